/*
 * Checks a user name, password and domain against Windows accounts in three ways and reports the
 * outcome as 1 for accepted or 0 otherwise. Two methods open a PrincipalContext, one for a domain
 * and one for an application directory, and call ValidateCredentials. The third reaches the native
 * LogonUser through IsValidateCredentials. Each int-returning method trims its inputs and turns
 * any exception into 0, so callers see an error the same way as a rejected password. No state is
 * shared between the static methods.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace ManagedCSharp
{
    public class LoginValidator
    {
        /// <summary>
        /// LogonUser returns true and writes a token handle into phToken when Windows accepts the
        /// credentials, and false when it rejects them.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern bool LogonUser(string userName, string domainName, string password,
            int LogonType, int LogonProvider, ref IntPtr phToken);

        public static string GetLoggedInUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }
       
        public static bool IsValidateCredentials(string userName, string password, string domain)
        {
            var handle = IntPtr.Zero;
            // The logon type and provider are fixed at 2 and 0, and the bool result is passed back
            // unchanged.
            var result = LogonUser(userName, domain, password, 2, 0, ref handle);
            return result;
        }

        public static int LoginWithDomain(string userName, string password, string domain)
        {
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, domain.Trim()))
                {
                    // Trimming means padded input is checked without its spaces; for example, ' pw
                    // ' is tested as 'pw'.
                    return context.ValidateCredentials(userName.Trim(), password.Trim()) ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                // Failures such as an unreachable domain land here and yield 0, the same value a
                // wrong password gives.
                var sb = new StringBuilder();
                sb.AppendLine("Validate using Domain");
                sb.Append("User name: '" + userName.Trim() + "', ");
                sb.Append("Password: '***', ");
                sb.AppendLine("Domain: '" + domain.Trim() + "'");
                sb.AppendLine(ex.ToString());
                return 0;
            }
        }

        public static int LoginWithActiveDirectory(string userName, string password, string domain)
        {
            try
            {
                // An ApplicationDirectory context treats domain as the name of a directory server
                // rather than a Windows domain.
                using (var context = new PrincipalContext(ContextType.ApplicationDirectory, domain.Trim()))
                {
                    return context.ValidateCredentials(userName.Trim(), password.Trim()) ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Validate using ApplicationDirectory");
                sb.Append("User name: '" + userName.Trim() + "', ");
                sb.Append("Password: '***', ");
                sb.AppendLine("Domain: '" + domain.Trim() + "'");
                sb.AppendLine(ex.ToString());
                return 0;
            }
        }

        public static int ValidateUsingWindows(string userName, string password, string domain)
        {
            try
            {
                GetLoggedInUserName();
                // Inputs are trimmed here because IsValidateCredentials passes them to LogonUser
                // as given.
                return IsValidateCredentials(userName.Trim(), password.Trim(), domain.Trim()) ? 1 : 0;
            }
            catch (Exception ex)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Validate using Windows");
                sb.Append("User name: '" + userName.Trim() + "', ");
                sb.Append("Password: '***', ");
                sb.AppendLine("Domain: '" + domain.Trim() + "'");
                sb.AppendLine(ex.ToString());
                return 0;
            }
        }
    }
}
