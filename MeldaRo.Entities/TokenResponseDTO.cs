/*
 * Carries site, token and user id as three plain strings.
 */
namespace MeldaRo.Entities
{
    public class TokenResponseDTO
    {
        public string Site { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
    }
}
