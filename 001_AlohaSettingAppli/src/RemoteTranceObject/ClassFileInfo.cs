/*
 * Carries a mode and a phone number across a .NET Remoting boundary as an event. Because the class
 * derives from MarshalByRefObject, a client calling DataTrance on a proxy runs the call in the
 * hosting domain. There OnTrance is raised to local subscribers with a new ClassFileInfoEventArg;
 * with no subscribers the call does nothing.
 */
using System;
using System.Runtime.Remoting;
using System.Security.Permissions;

namespace RemoteTranceObject
{
    public class ClassFileInfo : MarshalByRefObject
    {
        public event CallEventHandler OnTrance;
        public delegate void CallEventHandler(ClassFileInfoEventArg e);

        public class ClassFileInfoEventArg : EventArgs
        {
            private int mode;
            public int Mode
            {
                get { return mode; }
                set { mode = value; }
            }
            private string telNum = "";
            public string TelNum
            {
                get { return telNum; }
                set { telNum = value; }
            }
            public ClassFileInfoEventArg(int tmpMode, string tmpNum)
            {
                mode = tmpMode;
                telNum = tmpNum;
            }
        }

        public void DataTrance(int tmpmode, string tmptelNum)
        {
            if (OnTrance != null)
            {
                OnTrance(new ClassFileInfoEventArg(tmpmode, tmptelNum));
            }
        }
    }
}
