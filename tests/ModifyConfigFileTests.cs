/*
 * Tests drive the install action the way a host would: each test writes a throwaway config into
 * its own temp directory, passes name=value arguments as the install context, calls Install, then
 * reads the rewritten file back by XPath. They cover a server layout, a client layout run without
 * serverOrClient, and the refusals for missing arguments, files and nodes.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Xml;
using Restart.Installer.CustomActions;
using Xunit;

public class ModifyConfigFileTests
{
    private const string PasswordSetting = "<setting name='Password'><value>old</value></setting>";

    private static string WriteConfig(string body)
    {
        // A random folder name per call keeps tests from sharing one app.config.
        var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "app.config"), "<configuration>" + body + "</configuration>");
        return dir;
    }

    private static void Install(params string[] args)
    {
        // Built the same way as the console host, with an empty state dictionary.
        new ModifyConfigFile { Context = new InstallContext(null, args) }.Install(new Hashtable());
    }

    private static string Read(string dir, string xpath)
    {
        var doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "app.config"));
        // SelectSingleNode gives null when nothing matches, so a missing node fails the test with
        // a NullReferenceException.
        return doc.SelectSingleNode(xpath).InnerText;
    }

    [Fact]
    public void ServerLayoutSetsFirstBaseAddressAndPassword()
    {
        var dir = WriteConfig("<baseAddresses><add baseAddress='net.tcp://my-home-server/a' />"
            + "<add baseAddress='net.tcp://my-home-server/b' /></baseAddresses>" + PasswordSetting);
        Install("targetDir=" + dir, "configFile=app.config", "serverOrClient=server", "server=box1", "password=s3cret");
        Assert.Equal("net.tcp://box1/a", Read(dir, "//add[1]/@baseAddress"));
        Assert.Equal("net.tcp://my-home-server/b", Read(dir, "//add[2]/@baseAddress"));
        Assert.Equal("s3cret", Read(dir, "//setting/value"));
    }

    [Fact]
    public void ClientLayoutSetsEndpointAddressIdentityAndPassword()
    {
        var dir = WriteConfig("<services><endpoint><identity><servicePrincipalName value='host/my-home-server' /></identity></endpoint></services>"
            + "<client><endpoint address='net.tcp://my-home-server/a'><identity>"
            + "<servicePrincipalName value='host/my-home-server' /></identity></endpoint></client>" + PasswordSetting);
        // Without a server argument the install must fail; the next call then runs on the same
        // file.
        Assert.Throws<InstallException>(() => Install("targetDir=" + dir, "configFile=app.config", "password=s3cret"));
        Install("targetDir=" + dir, "configFile=app.config", "server=box1", "password=s3cret");
        Assert.Equal("net.tcp://box1/a", Read(dir, "//endpoint/@address"));
        // The identity under services keeps its old host; only the one under client changes.
        Assert.Equal("host/my-home-server", Read(dir, "//services//servicePrincipalName/@value"));
        Assert.Equal("host/box1", Read(dir, "//client//servicePrincipalName/@value"));
        Assert.Equal("s3cret", Read(dir, "//setting/value"));
    }

    [Fact]
    public void RefusesMissingParametersFilesAndNodes()
    {
        // This config has a base address but no Password setting, which the server run below
        // relies on.
        var dir = WriteConfig("<baseAddresses><add baseAddress='net.tcp://my-home-server/a' /></baseAddresses>");
        Assert.Equal("Target directory was not provided to set configuration values.",
            Assert.Throws<InstallException>(() => Install("configFile=app.config")).Message);
        Assert.Equal("Config file was not provided to set configuration values.",
            Assert.Throws<InstallException>(() => Install("targetDir=" + dir)).Message);
        Assert.Equal("Config file does not exist: " + Path.Combine(dir, "none.config"),
            Assert.Throws<InstallException>(() => Install("targetDir=" + dir, "configFile=none.config")).Message);

        var before = File.ReadAllBytes(Path.Combine(dir, "app.config"));
        // The exception type is left open here; the byte comparison afterwards requires the file
        // to be unchanged by the failed run.
        Assert.ThrowsAny<Exception>(() => Install("targetDir=" + dir, "configFile=app.config", "serverOrClient=server", "server=box1", "password=s3cret"));
        Assert.Equal(before, File.ReadAllBytes(Path.Combine(dir, "app.config")));
    }
}
