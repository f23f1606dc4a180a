namespace AlohaSettingAppli {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    public sealed class AlohaCTIEngine2 : global::System.Configuration.ApplicationSettingsBase {
        
        private static AlohaCTIEngine2 defaultInstance = ((AlohaCTIEngine2)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AlohaCTIEngine2())));
        
        public AlohaCTIEngine2() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
            // Code to execute before the value of a user setting is changed
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
            // Code to execute before the entire settings store is saved
        }
        
        public static AlohaCTIEngine2 Default {
            get {
                return defaultInstance;
            }
        }
    }
}
