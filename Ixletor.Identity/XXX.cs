/*
 * Carries one tenant string, which starts as an empty string rather than null.
 */
namespace Ixletor.Identity
{
    public class XXX
    {
        public string Tenant { get; set; } = string.Empty;
    }
}
