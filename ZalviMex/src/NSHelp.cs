/*
 * Shows an HTML string in an embedded WebBrowser, with a one-item menu whose OK entry raises
 * HelpClosed. LocalMenu hands that menu out for a containing form to use. ForceResize sizes this
 * control and the browser to the parent, so it needs the control to be placed in a parent first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Resources;
using System.Runtime.CompilerServices;


namespace ZalviMex {
    public class NSHelp : System.Windows.Forms.UserControl {

        public delegate void HelpClosedHandler(object sender,HelpClosedArgs e);		
        
        System.Windows.Forms.MainMenu MenuHelp;
        System.Windows.Forms.WebBrowser webBrowser;


        public NSHelp(string htmlSource) {

            // Menus
            MenuHelp = new System.Windows.Forms.MainMenu();
            System.Windows.Forms.MenuItem MenuHelpOk = new System.Windows.Forms.MenuItem();
            // Falls back to "OK" when the language lookup returns an empty string for "ok".
            MenuHelpOk.Text = MultiLang.LangItem("ok"); if(MenuHelpOk.Text=="") MenuHelpOk.Text="OK";
            MenuHelp.MenuItems.Add( MenuHelpOk );
            MenuHelpOk.Click += new System.EventHandler( this.OnOkClicked ); // Code when OK is clicked...
            
            // WebBrowser
            webBrowser = new System.Windows.Forms.WebBrowser();
            this.Controls.Add(webBrowser);

            // The string is rendered as markup directly, so no file or URL is loaded.
            webBrowser.DocumentText = htmlSource;
            webBrowser.Focus();
        } //------------------------------------------------------------

        // The help page followed by the licence page, in the one browser.
        public NSHelp(string help, string license) : this(help + license) {
        } //------------------------------------------------------------


        //--------------------------- Public -------------------------
        public System.Windows.Forms.MainMenu LocalMenu { get { return MenuHelp; } }
        
        public void FocusNow() { 
          webBrowser.Focus(); 
        } //-----------------------------------------------------------
        
        public void ForceResize() {
          // aparently this is what forces automatic resize
      	  this.Location = new Point(0,0);
          // Parent is read here, so calling this before the control has a parent fails; both this
          // control and the browser take the parent's full client size.
          this.ClientSize = new System.Drawing.Size(this.Parent.ClientSize.Width,this.Parent.ClientSize.Height); 
          webBrowser.ClientSize = new System.Drawing.Size(this.Parent.ClientSize.Width,this.Parent.ClientSize.Height);
        } //---------------------------------------------------------
        
        // -------------------- Events invoking ----------------------
        private void OnOkClicked(object sender,EventArgs e) {
          this.OnHelpClosed();
        } //---------------------------------------------------------

        public event HelpClosedHandler HelpClosed;
        protected virtual void OnHelpClosed() {
          HelpClosedArgs argHelpClosed = new HelpClosedArgs();
          // The null check skips raising the event when no handler is subscribed.
          if(HelpClosed!=null) HelpClosed(this,argHelpClosed);
        } //----------------------------------------------------------
    
    } //-----------------------------------------------------------------------------
    

    /// <summary>
    /// Carries no data; the event only signals that OK was clicked.
    /// </summary>
    public class HelpClosedArgs : EventArgs {
    } //------------------------------------------------------------------------------------
} //------------------------------------------------------------------------------------
