using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Master.Tests.Startup;

/// <summary>
/// An LDAP directory for the directory sign-in tests: slapd (Debian's package slapd, which .ci/run
/// installs) of its own on a free local port, below <see cref="Domain"/>, bound as <see cref="BindingId"/>
/// with <see cref="BindingSecret"/>, holding the inetOrgPerson users it is started with.
/// </summary>
public sealed class DirectoryServer : IDisposable
{
    public const string Domain = "test.local";
    public const string BindingId = "cn=admin,dc=test,dc=local";
    public const string BindingSecret = "secret";

    private readonly string _folder = Directory.CreateTempSubdirectory("slapd-").FullName;
    private readonly Process _slapd;

    public int Port { get; }

    public DirectoryServer(params (string Uid, string Password)[] users)
    {
        var config = Path.Combine(_folder, "slapd.conf");
        File.WriteAllText(config, string.Join('\n', "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
            "include /etc/ldap/schema/inetorgperson.schema", "database ldif", "suffix \"dc=test,dc=local\"",
            $"rootdn \"{BindingId}\"", $"rootpw {BindingSecret}", $"directory {_folder}", ""));
        var entries = users.Select(u => $"dn: uid={u.Uid},dc=test,dc=local\nobjectClass: inetOrgPerson\nuid: {u.Uid}\ncn: {u.Uid}\nsn: {u.Uid}\nuserPassword: {u.Password}\n");
        File.WriteAllText(Path.Combine(_folder, "users.ldif"),
            string.Join('\n', entries.Prepend("dn: dc=test,dc=local\nobjectClass: dcObject\nobjectClass: organization\ndc: test\no: test\n")));
        using (var add = Process.Start("/usr/sbin/slapadd", ["-f", config, "-l", Path.Combine(_folder, "users.ldif")]))
        {
            add.WaitForExit();
            Assert.Equal(0, add.ExitCode);
        }

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // -d keeps slapd in the foreground, so that Dispose ends it.
        _slapd = Process.Start("/usr/sbin/slapd", ["-f", config, "-h", $"ldap://127.0.0.1:{Port}/", "-d", "0"]);
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        throw new TimeoutException($"slapd did not listen on port {Port}");
    }

    public void Dispose()
    {
        _slapd.Kill();
        _slapd.WaitForExit();
        Directory.Delete(_folder, true);
    }
}
