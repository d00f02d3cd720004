/*
 * Tests DependencyInst.Installer in a fresh temporary folder: how it derives the install folder
 * from the assemblypath parameter, that installing unpacks c2cbin/c2cbin.zip into the install
 * folder, and that uninstalling removes the c2cbin, FTDI and MNC140_2.90x64 folders while the
 * unpacked bin folder stays.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.IO.Compression;
using Xunit;

public class InstallerTests
{
    /// <summary>
    /// An installer whose install folder is a new temporary folder, given with backslashes as the
    /// setup program gives it (MONO_IOMAP=all resolves them).
    /// </summary>
    static DependencyInst.Installer InstallerIn(out string folder)
    {
        folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        var installer = new DependencyInst.Installer { Context = new InstallContext() };
        installer.Context.Parameters["assemblypath"] = folder.Replace('/', '\\') + "\\DependencyInst.exe";
        return installer;
    }

    [Fact]
    public void AssemblyPathDropsTheLastSegmentAndIsEmptyWithoutParameters()
    {
        var installer = new DependencyInst.Installer { Context = new InstallContext() };
        // With no assemblypath parameter the folder is empty.
        Assert.Equal("", installer.getAssemblyPath());
        installer.Context.Parameters["assemblypath"] = "C:\\App\\Setup.dll";
        // The file name is dropped and no trailing backslash is kept.
        Assert.Equal("C:\\App", installer.getAssemblyPath());
    }

    [Fact]
    public void InstallUnpacksTheComponentsAndUninstallDeletesThem()
    {
        var installer = InstallerIn(out string folder);
        string zip = Path.Combine(folder, "c2cbin", "c2cbin.zip");
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            // The entry lands in folder/bin, not under c2cbin, so archive paths are taken relative
            // to the install folder.
            archive.CreateEntry("bin/tool.txt");
        }
        installer.TryInstallC2C();
        Assert.True(File.Exists(Path.Combine(folder, "bin", "tool.txt")));

        Directory.CreateDirectory(Path.Combine(folder, "FTDI"));
        Directory.CreateDirectory(Path.Combine(folder, "MNC140_2.90x64"));
        installer.Uninstall(null);
        // Only bin is left, so the unpacked files survive uninstall.
        Assert.Equal(new[] { Path.Combine(folder, "bin") }, Directory.GetDirectories(folder));
    }
}
