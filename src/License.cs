/*
 * Decides whether the add-in counts as licensed. Expired is computed once and cached: it is true
 * only when the stored license fails verification, the evaluation period is over and the machine
 * is joined to a domain. License data is read from the current user's registry hive first, then
 * the local machine hive, and verified as an RSA SHA1 signature over the trimmed user name using
 * the embedded public key. The evaluation start date lives under a registry key whose name is
 * built from the machine ID. Win32 wraps the Netapi32 call that reports domain membership.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace BackSync
{
    public static class License
    {
        /// <summary>
        /// Holds only a public key, so it can verify license signatures but not create them.
        /// </summary>
        private const string PublicKey = @"
            <RSAKeyValue>
                <Modulus>1L77Hb+O0ET7VrQ/bu+Uj8TMGojvsPOriOkkYsA5OpImlAM2b5T4jQj8E3alrkc7M3XByyLK7UpG7x/ZiZL/jQ==</Modulus>
                <Exponent>AQAB</Exponent>
            </RSAKeyValue>";
        /// <summary>
        /// Compared with "&lt;=", so the period includes its last day.
        /// </summary>
        private const int EvaludationDays = 14;
        /// <summary>
        /// The same subkey path is used under both the user and machine hives.
        /// </summary>
        private const string AddinRegistryPath = @"Software\PrileLin\BackSync";
        public static bool IsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            if (identity == null) return false;
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// Returns false for null, an empty name or key, and any exception, such as a key that is
        /// not valid Base64.
        /// </summary>
        public static bool IsLicenseInfoValid(KeyInfo keyInfo)
        {
            if (keyInfo == null || string.IsNullOrEmpty(keyInfo.UserName) || string.IsNullOrEmpty(keyInfo.LicenseKey)) return false;
            try
            {
                var provider = new RSACryptoServiceProvider();
                provider.FromXmlString(PublicKey);
                // The name is trimmed before verification, so leading or trailing spaces do not
                // matter; the key itself is not trimmed.
                var userCode = Encoding.UTF8.GetBytes(keyInfo.UserName.Trim());
                var key = Convert.FromBase64String(keyInfo.LicenseKey);
                return provider.VerifyData(userCode, CryptoConfig.MapNameToOID("SHA1"), key);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Null means not yet computed; after that the value is reused, and only SetLicenseInfo
        /// changes it.
        /// </summary>
        private static bool? _licenseExpired;
        public static bool Expired
        {
            get
            {
                // IsEvaluation runs only when the license fails, and it may create the
                // install-date key as a side effect.
                if (_licenseExpired == null)
                    _licenseExpired = !IsLicenseInfoValid(GetLicenseInfo()) && !IsEvaluation() && !IsCommunity();
                return _licenseExpired.Value;
            }
        }
        public static bool IsEvaluation()
        {
            return GetDaysInstalled() <= EvaludationDays;
        }
        public static int GetEvaluationDyasLeft()
        {
            // Example: installed 10 days ago gives 14 - 10 = 4; on day 14 it returns 0 while
            // IsEvaluation is still true.
            return IsEvaluation() ? EvaludationDays - GetDaysInstalled() : 0;
        }
        private static int GetDaysInstalled()
        {
            // Despite its name, this holds today's date; both dates have no time part, so Days
            // counts whole days.
            var installDateTime = DateTime.Now.Date;
            return installDateTime.Subtract(GetInstallDate()).Days;
        }

        public class KeyInfo
        {
            public string UserName
            {
                get;
                set;
            }
            public string LicenseKey
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Returns null only when the subkey is missing; missing values become empty strings, which
        /// IsLicenseInfoValid rejects.
        /// </summary>
        private static KeyInfo GetLicenseInfo(bool admin)
        {
            using (var registryKey = (admin ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(AddinRegistryPath, RegistryKeyPermissionCheck.ReadSubTree))
            {
                if (registryKey == null) return null;
                return new KeyInfo
                {
                    UserName = registryKey.GetValue("UserName")?.ToString() ?? "",
                    LicenseKey = registryKey.GetValue("License")?.ToString() ?? ""
                };
            }
        }
        internal static KeyInfo GetLicenseInfo()
        {
            // The user hive wins even if its values are empty; the machine hive is read only when
            // the user subkey is absent.
            return GetLicenseInfo(false) ?? GetLicenseInfo(true);
        }
        private static string GetWindowsId()
        {
            // On a 64-bit system the 64-bit view is used, so a 32-bit process still reads the real
            // MachineGuid.
            using (var idKey = RegistryKey.OpenBaseKey(
                  RegistryHive.LocalMachine,
                  Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default))
            {
                using (var cryptography = idKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    // A fixed GUID is used when the Cryptography key is missing.
                    return cryptography != null ? Convert.ToString(cryptography.GetValue("MachineGuid")) : "52A9D1C5-8FAA-478E-8EB9-0CF54142369E";
                }
            }
        }
        private static DateTime GetInstallDate()
        {
            var idNamespace = new Guid("A2EB7701-9D4E-488C-9888-8362F52833B1");
            // The stored date is found again only if this produces the same value on each run.
            var uuid = Uuid.NewUuid(idNamespace, GetWindowsId());
            var regKeyName = $@"SOFTWARE\Classes\{uuid.ToString("B")}";
            using (var regKey = Registry.CurrentUser.OpenSubKey(regKeyName))
            {
                if (regKey != null)
                    return DateTime.FromOADate(Convert.ToDouble(regKey.GetValue(null)));
                // On the first check the key is created with today's date, so the evaluation
                // starts then.
                var today = DateTime.Now.Date;
                using (var key = Registry.CurrentUser.CreateSubKey(regKeyName))
                {
                    // If CreateSubKey returns null, nothing is stored and today is still returned.
                    key?.SetValue(null, today.ToOADate());
                }
                return today;
            }
        }
        internal static bool SetLicenseInfo(KeyInfo keyInfo)
        {
            if (!IsLicenseInfoValid(keyInfo)) return false;
            // The cache is set before the registry write, so it stays false for this session even
            // if the write returns false.
            _licenseExpired = false;
            // Writes to the machine hive for administrators, but reads prefer the user hive.
            using (var registryKey = (IsAdmin() ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(AddinRegistryPath))
            {
                if (registryKey == null) return false;
                registryKey.SetValue("UserName", keyInfo.UserName);
                registryKey.SetValue("License", keyInfo.LicenseKey);
                return true;
            }
        }

        public static bool IsCommunity()
        {
            // A machine that is not joined to a domain is treated as community use.
            return !Win32.IsInDomain();
        }
    }

    internal static class Win32
    {
        [DllImport("Netapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);
        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);
        /// <summary>
        /// The values follow the native join-status order, 0 to 3.
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }
        public static bool IsInDomain()
        {
            NetJoinStatus status;
            // The return code is ignored; the result depends only on the status value.
            NetGetJoinInformation(null, out var domain, out status);
            if (domain != IntPtr.Zero)
            {
                // The domain buffer belongs to Netapi32 and is released with its own free call.
                NetApiBufferFree(domain);
            }
            return status == NetJoinStatus.NetSetupDomainName;
        }
    }
}
