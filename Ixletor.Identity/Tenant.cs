/*
 * Pairs a tenant name with a database value; both start empty rather than null.
 */
namespace Ixletor.Identity
{
    public class Tenant
    {
        public string Name { get; set; } = string.Empty;

        public string DB { get; set; } = string.Empty;
    }
}
