// Part of the YubiCloud stand-in (Yubico OTP validation service): makes and reads Yubico OTPs.
using System.Security.Cryptography;

namespace YubiCloud;

public record OtpFields(byte[] PrivateId, int Counter, int Timestamp, int Session);

public static class YubiOtp
{
    private const string Modhex = "cbdefghijklnrtuv";

    // OTP = public id + modhex(AES-128-ECB(uid 6 | useCtr 2 | tstp 3 | sessionCtr 1 | rnd 2 | crc 2))
    public static string Create(string publicId, byte[] aesKey, byte[] privateId, int counter, int session)
    {
        var block = new byte[16];
        privateId.CopyTo(block, 0);
        BitConverter.TryWriteBytes(block.AsSpan(6), (ushort)counter);
        var tstp = Random.Shared.Next(1 << 24);
        block[8] = (byte)tstp; block[9] = (byte)(tstp >> 8); block[10] = (byte)(tstp >> 16);
        block[11] = (byte)session;
        Random.Shared.NextBytes(block.AsSpan(12, 2));
        BitConverter.TryWriteBytes(block.AsSpan(14), (ushort)~Crc16(block.AsSpan(0, 14)));
        using var aes = Aes.Create();
        aes.Key = aesKey;
        return publicId + string.Concat(aes.EncryptEcb(block, PaddingMode.None).Select(b => $"{Modhex[b >> 4]}{Modhex[b & 15]}"));
    }

    // null when the token is no well-formed OTP for this key (modhex, CRC)
    public static OtpFields? Read(string token, byte[] aesKey)
    {
        if (token.Length < 32 || token.Any(c => !Modhex.Contains(c))) return null;
        var cipher = Convert.FromHexString(string.Concat(token[^32..].Select(c => "0123456789abcdef"[Modhex.IndexOf(c)])));
        using var aes = Aes.Create();
        aes.Key = aesKey;
        var block = aes.DecryptEcb(cipher, PaddingMode.None);
        if (Crc16(block) != 0xF0B8) return null;
        return new OtpFields(block[..6], BitConverter.ToUInt16(block, 6) & 0x7fff,
            block[8] | block[9] << 8 | block[10] << 16, block[11]);
    }

    // CRC-16 (ISO 13239); over a block with its CRC the residue is 0xF0B8
    private static int Crc16(ReadOnlySpan<byte> data)
    {
        int crc = 0xffff;
        foreach (var b in data)
        {
            crc ^= b;
            for (var i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
        }
        return crc;
    }
}
