using Microsoft.EntityFrameworkCore;

namespace Telbezo.Identity.Model;

/// <summary>
/// The identity database (connection "td13identity"): users with their password hash and second factors,
/// the tenants they may sign in to, and the claims each tenant adds to td13 tokens. Tables: Sql/td13identity.sql.
/// </summary>
public class TdIdentityDbContext(DbContextOptions<TdIdentityDbContext> options) : DbContext(options)
{
    public DbSet<User> Users => Set<User>();
    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<UserTenant> UserTenants => Set<UserTenant>();
    public DbSet<Fido2Device> Fido2Devices => Set<Fido2Device>();
    public DbSet<U2FDevice> U2FDevices => Set<U2FDevice>();
    public DbSet<YubiKey> YubiKeys => Set<YubiKey>();
    public DbSet<OtpDevice> OtpDevices => Set<OtpDevice>();
    public DbSet<TenantClaim> TenantClaims => Set<TenantClaim>();
}

public class User
{
    public int Id { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string UserName_Lower { get; set; } = string.Empty;
    /// <summary>PasswordHash text; null for users migrated without one (their first password is their id).</summary>
    public string? PasswordHash { get; set; }
    /// <summary>td13 sign-ins of this user need a second factor.</summary>
    public bool TwoFactorEnabled { get; set; }

    public ICollection<UserTenant> Tenants { get; set; } = [];
    public ICollection<Fido2Device> Fido2Devices { get; set; } = [];
    public ICollection<U2FDevice> U2FDevices { get; set; } = [];
    public ICollection<YubiKey> YubiKeys { get; set; } = [];
    public ICollection<OtpDevice> OtpDevices { get; set; } = [];
}

public class Tenant
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

/// <summary>A user's access to a tenant; its id is the subject of a td13 sign-in.</summary>
public class UserTenant
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; } = null!;
    public int TenantId { get; set; }
    public Tenant Tenant { get; set; } = null!;
}

public class Fido2Device
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public byte[] CredentialId { get; set; } = [];
    /// <summary>COSE-encoded public key</summary>
    public byte[] PublicKey { get; set; } = [];
    public byte[] UserHandle { get; set; } = [];
    public uint SignatureCounter { get; set; }
}

/// <summary>A key registered with the older U2F protocol (AppID extension).</summary>
public class U2FDevice
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public byte[] KeyHandle { get; set; } = [];
    /// <summary>raw uncompressed P-256 point (65 bytes)</summary>
    public byte[] PublicKey { get; set; } = [];
    public uint CounterDevice { get; set; }
}

/// <summary>A YubiKey in OTP mode, known by its public id (the first 12 modhex characters of its OTPs).</summary>
public class YubiKey
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string PublicId { get; set; } = string.Empty;
}

/// <summary>A time-based one-time password generator (RFC 6238: HMAC-SHA1, 6 digits, 30 s).</summary>
public class OtpDevice
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public byte[] Secret { get; set; } = [];
}

public class TenantClaim
{
    public int Id { get; set; }
    public int TenantId { get; set; }
    public Tenant Tenant { get; set; } = null!;
    public string Type { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
