/*
 * Decrypts a string by running a bundled Java jar as a child process and returning its cleaned
 * standard output. The java executable comes from configuration, and the jar path is built from
 * the current working directory, so both must resolve at run time. A nonzero exit code or a
 * failure to start is printed to the console and rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using TelreNix.DAC.Interface;
using MeldaRo.Entities;
using MeldaRo.Entities.Interface;
using Microsoft.Extensions.Options;

namespace TelreNix.DAC.Implement
{
    public class CryptoOperations : ICryptoOperations
    {
        private ICustomLogger _logger;
        private readonly IOptions<AppConfigConstants> _appConfig;

        public CryptoOperations(ICustomLogger logger, IOptions<AppConfigConstants> appConfig)
        {
            _logger = logger;
            _appConfig = appConfig;
        }
        public string generateDecryptedKey(string encryptedInput)
        {
            try
            {
                var currentDirectory = Directory.GetCurrentDirectory();
                string javaPath = this._appConfig.Value.javaPath;
                string jarPath = Path.Combine(currentDirectory, "Assets", "Jar", "PasswordUtility.jar");

                ProcessStartInfo psi = new ProcessStartInfo(javaPath);
                psi.ArgumentList.Add("-jar");
                psi.ArgumentList.Add(jarPath);
                psi.ArgumentList.Add("decrypt");
                // A null or empty input is not passed, so the jar gets only the decrypt command.
                if (!string.IsNullOrEmpty(encryptedInput))
                {
                    psi.ArgumentList.Add(encryptedInput);
                }

                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;

                using (Process process = new Process())
                {
                    process.StartInfo = psi;
                    process.Start();

                    // Reading all output before WaitForExit keeps a full output pipe from blocking
                    // the child while the parent waits.
                    string result = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        throw new Exception($"Java process exited with code {process.ExitCode}");
                    }

                    // For output "abc\r\n", removing "\n" leaves "abc\r", and Trim yields "abc".
                    return result.Replace("\n", string.Empty).Trim();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                throw;
            }
        }
    }
}
