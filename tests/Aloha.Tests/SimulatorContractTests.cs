/*
 * Checks that the WCF contracts and command IDs declared separately in the simulator and the
 * settings application stay compatible on the wire. Describe flattens a contract into one string
 * of its name, namespace, callback type name and, per operation, the one-way flag, message
 * directions, actions and body part names. The test compares these strings for four contract
 * pairs, then compares the CustomCommandID enums by sorted names and by each name's integer value.
 */
using System;
using System.Linq;
using System.ServiceModel.Description;
using System.Text;
using AlohaSettingAppli.Common;
using Xunit;

namespace Aloha.Tests
{
    /// <summary>
    /// シミュレータと設定アプリの WCF 契約が通信上一致すること
    /// </summary>
    public class SimulatorContractTests
    {
        private static string Describe(Type contract)
        {
            ContractDescription description = ContractDescription.GetContract(contract);
            StringBuilder text = new StringBuilder();
            // Contracts without a callback add an empty part here, since the null name
            // concatenates as empty.
            text.Append(description.Name + " " + description.Namespace + " " + description.CallbackContractType?.Name);
            foreach (OperationDescription operation in description.Operations)
            {
                text.Append(" | " + operation.Name + " " + operation.IsOneWay);
                foreach (MessageDescription message in operation.Messages)
                {
                    text.Append(" " + message.Direction + " " + message.Action);
                    foreach (MessagePartDescription part in message.Body.Parts)
                    {
                        text.Append(" " + part.Name);
                    }
                }
            }
            return text.ToString();
        }

        [Fact]
        public void ContractsAndCommandIDsMatch()
        {
            var app = typeof(R).Assembly;
            var sim = typeof(AlohaTellSimulator.HostSim).Assembly;
            foreach (string name in new[] { "IHost", "ICallback", "IHostSim", "ICallbackSim" })
            {
                // The settings application nests its contracts in NotifyIconController, shown by
                // the + in the name, while the simulator declares them at namespace level; true
                // makes a missing type fail at once.
                Assert.Equal(Describe(app.GetType("AlohaSettingAppli.FormAndWindow.NotifyIconController+" + name, true)),
                             Describe(sim.GetType("AlohaTellSimulator." + name, true)));
            }

            Type simIds = sim.GetType("AlohaTellSimulator.CustomCommandID", true);
            // Sorting makes the comparison about the set of names only; differing values are
            // caught by the loop below.
            Assert.Equal(Enum.GetNames(typeof(R.CustomCommandID)).OrderBy(n => n), Enum.GetNames(simIds).OrderBy(n => n));
            foreach (string name in Enum.GetNames(simIds))
            {
                Assert.Equal((int)Enum.Parse(typeof(R.CustomCommandID), name), (int)Enum.Parse(simIds, name));
            }
        }
    }
}
