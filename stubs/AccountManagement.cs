// Stand-in for the domain and the AD LDS directory (System.DirectoryServices.AccountManagement),
// sign-in services: it accepts exactly the accounts listed in the file that the environment
// variable STUB_ACCOUNTS names, one "domain user password" a line.
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public class PrincipalContext : IDisposable
    {
        private readonly string name;

        public PrincipalContext(ContextType contextType, string name)
        {
            this.name = name;
        }

        public bool ValidateCredentials(string userName, string password)
        {
            string file = Environment.GetEnvironmentVariable("STUB_ACCOUNTS");
            string[] account = { name, userName, password };
            return File.Exists(file) && File.ReadLines(file)
                .Any(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).SequenceEqual(account));
        }

        public void Dispose()
        {
        }
    }
}
