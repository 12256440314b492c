/*
 * Delivery results made of a success flag and a message; SMTPResponse adds nothing.
 */
namespace MeldaRo.Entities
{
    public class SFTPResponse
    {
        public bool isSuccess { get; set; }
        public string Message { get; set; }
    }
    public class SMTPResponse : SFTPResponse
    {
        
    }
}
