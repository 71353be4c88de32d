/*
 * Edits an installed XML configuration file during setup, using parameters passed through the
 * installer context. Install checks its inputs, loads the file, hands the document to either the
 * server or the client editor, then saves it back to the same path. Both editors put the given
 * server name in place of the literal host text in addresses, and write the password into the
 * Password setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Xml;

namespace Restart.Installer.CustomActions
{
    [RunInstaller(true)]
    public class ModifyConfigFile : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        public ModifyConfigFile()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // These keys must match the names in the custom action's data. A missing key comes
            // back as null.
            var targetDir = Context.Parameters["targetDir"];
            var configFilename = Context.Parameters["configFile"];
            var serverOrClient = Context.Parameters["serverOrClient"];
            var server = Context.Parameters["server"];
            var password = Context.Parameters["password"];
            if (String.IsNullOrEmpty(targetDir)) throw new InstallException("Target directory was not provided to set configuration values.");
            if (String.IsNullOrEmpty(configFilename)) throw new InstallException("Config file was not provided to set configuration values.");
            // Path.Combine lets an absolute configFile value replace targetDir entirely.
            var configFile = new FileInfo(Path.Combine(targetDir,configFilename));
            if (!configFile.Exists)throw new InstallException("Config file does not exist: " + configFile.FullName);
            var doc = new XmlDocument();
            doc.Load(configFile.FullName);
            if (String.IsNullOrEmpty(server)) throw new InstallException("Server was not provided to set configuration values.");

            // Only the exact, case-sensitive text "server" takes the server branch. Null, empty or
            // any other value edits the file as a client config.
            if (serverOrClient == "server") ModifyServerConfig(doc, server, password);
            else ModifyClientConfig(doc, server, password);

            // This is the only write, so a throw in either editor leaves the file on disk
            // unchanged.
            doc.Save(configFile.FullName);
        }

        private void ModifyServerConfig(XmlDocument doc, string server, string password)
        {
            var baseAddress = doc.SelectSingleNode("//baseAddresses/add/@baseAddress");
            baseAddress.InnerText = baseAddress.InnerText.Replace("my-home-server", server);

            var passwordNode = doc.SelectSingleNode("//setting[@name='Password']/value");
            passwordNode.InnerText = password;            
        }

        private void ModifyClientConfig(XmlDocument doc, string server, string password)
        {
            // Only the first client endpoint is edited. Its address and its servicePrincipalName
            // both get the same host.
            var endpoint = doc.SelectSingleNode("//client/endpoint");
            var address = endpoint.SelectSingleNode("@address");
            address.InnerText = address.InnerText.Replace("my-home-server", server);

            var spn = endpoint.SelectSingleNode("identity/servicePrincipalName/@value");
            spn.InnerText = spn.InnerText.Replace("my-home-server", server);

            var passwordNode = doc.SelectSingleNode("//setting[@name='Password']/value");
            passwordNode.InnerText = password;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
