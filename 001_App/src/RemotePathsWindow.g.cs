namespace App {
    
    
    /// <summary>
    /// RemotePathsWindow
    /// </summary>
    internal sealed partial class ItemListWindow2 : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Documents.Hyperlink helpLink;
        
        internal System.Windows.Controls.ListBox itemList;
        
        internal System.Windows.Controls.MenuItem newMenuItem;
        
        internal System.Windows.Controls.MenuItem editMenuItem;
        
        internal System.Windows.Controls.MenuItem deleteMenuItem;
        
        internal System.Windows.Controls.MenuItem moveUpMenuItem;
        
        internal System.Windows.Controls.MenuItem moveDownMenuItem;
        
        internal System.Windows.Controls.MenuItem saveMenuItem;
        
        internal System.Windows.Controls.MenuItem closeMenuItem;
        
        internal System.Windows.Controls.Button AddButton;
        
        internal System.Windows.Controls.Button EditButton;
        
        internal System.Windows.Controls.Button DeleteButton;
        
        internal System.Windows.Controls.StackPanel messagePanel;
        
        internal System.Windows.Controls.TextBlock messageText;
        
        internal System.Windows.Controls.Button SaveButton;
        
        private bool contentLoaded;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if ((this.contentLoaded != true)) {
                this.contentLoaded = true;
                System.Uri resourceLocater = new System.Uri("/tntdrive-ui-wpf;component/remotepathswindow.xaml", System.UriKind.Relative);
                
                #line 1 "..\..\RemotePathsWindow.xaml"
                System.Windows.Application.LoadComponent(this, resourceLocater);
                
                #line default
                #line hidden
            }
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.helpLink = ((System.Windows.Documents.Hyperlink)(target));
            return;
            case 2:
            this.itemList = ((System.Windows.Controls.ListBox)(target));
            return;
            case 3:
            this.newMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 4:
            this.editMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 5:
            this.deleteMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 6:
            this.moveUpMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 7:
            this.moveDownMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 8:
            this.saveMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 9:
            this.closeMenuItem = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 10:
            this.AddButton = ((System.Windows.Controls.Button)(target));
            return;
            case 11:
            this.EditButton = ((System.Windows.Controls.Button)(target));
            return;
            case 12:
            this.DeleteButton = ((System.Windows.Controls.Button)(target));
            return;
            case 13:
            this.messagePanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 14:
            this.messageText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.SaveButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
