using Microsoft.EntityFrameworkCore;
using Telbezo.Identity.Login;
using Telbezo.Identity.Model;
using Telbezo.Identity.Td13;

namespace Telbezo.Identity.SecondFactor;

/// <summary>Tells whether a td13 sign-in needs a second factor and which ones the user has.</summary>
public class SecondFactorCapabilityAnalyser(TdIdentityDbContext db)
{
    /// <summary>null when the user signs in with the password alone</summary>
    public async Task<RequiresSecondFactorLoginResult?> Analyse(Td13Subject subject)
    {
        if (!subject.TwoFactorEnabled)
        {
            return null;
        }

        var userId = subject.UserId;
        return new RequiresSecondFactorLoginResult
        {
            SubjectId = subject.SubjectId,
            Fido2s = await db.Fido2Devices.Where(x => x.UserId == userId).Select(x => x.CredentialId).ToArrayAsync(),
            U2fs = await db.U2FDevices.Where(x => x.UserId == userId).Select(x => x.KeyHandle).ToArrayAsync(),
            YubiKeys = await db.YubiKeys.Where(x => x.UserId == userId).Select(x => x.PublicId).ToArrayAsync(),
            Otps = await db.OtpDevices.Where(x => x.UserId == userId).Select(x => x.Id).ToArrayAsync(),
        };
    }
}
