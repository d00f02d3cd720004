/*
 * Checks all three validators against an account file that the AccountManagement stub reads.
 */
using System;
using System.IO;
using ManagedCSharp;
using Xunit;

public class LoginValidatorTests
{
    [Fact]
    public void EachValidationAcceptsAListedAccountAndRefusesAWrongPassword()
    {
        string accounts = Path.GetTempFileName();
        File.WriteAllText(accounts, "OTHER bob pw\nCORP alice s3cret\n");
        Environment.SetEnvironmentVariable("STUB_ACCOUNTS", accounts);
        Assert.EndsWith(Environment.UserName, LoginValidator.GetLoggedInUserName());
        foreach (Func<string, string, string, int> validate in new Func<string, string, string, int>[]
            { LoginValidator.ValidateUsingWindows, LoginValidator.LoginWithDomain, LoginValidator.LoginWithActiveDirectory })
        {
            // The stub compares names exactly, so for this to pass the validators must hand it the
            // name without its spaces; CORP picks the second account line.
            Assert.Equal(1, validate(" alice ", "s3cret", "CORP"));
            Assert.Equal(0, validate("alice", "wrong", "CORP"));
        }
    }
}
