/*
 * Contract for turning an encrypted string into its decrypted form.
 */
namespace TelreNix.DAC.Interface
{
    public interface ICryptoOperations
    {
        public string generateDecryptedKey(string encryptedinput);
    }
}
