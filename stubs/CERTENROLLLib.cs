// Stand-in for CERTENROLLLib, Windows' certificate enrollment library (certenroll.dll, a COM type
// library). It is compiled only where the build cannot import that library, as with `dotnet build`;
// Visual Studio's MSBuild on Windows takes the real one through the COMReference in SoltaRio.csproj.
// It holds only the types and members that Setup.xaml.cs uses. Enum members keep the real values;
// every method throws PlatformNotSupportedException, so the wizard stops at the certificate request.
using System;

namespace CERTENROLLLib
{
    public enum X509CertificateEnrollmentContext
    {
        /// <summary>
        /// Only the user context exists in this stub, while the real enumeration also has
        /// ContextMachine (0x2) and further contexts.
        /// </summary>
        ContextUser = 0x1
    }

    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 0x1,
        XCN_CRYPT_STRING_HEX = 0x4
    }

    public enum InstallResponseRestrictionFlags
    {
        AllowUntrustedCertificate = 0x2,
        AllowUntrustedRoot = 0x4
    }

    public enum PFXExportOptions
    {
        PFXExportChainWithRoot = 2
    }

    public enum X500NameFlags
    {
        XCN_CERT_NAME_STR_NONE = 0
    }

    public enum X509KeySpec
    {
        XCN_AT_KEYEXCHANGE = 1
    }

    public enum X509PrivateKeyUsageFlags
    {
        XCN_NCRYPT_ALLOW_ALL_USAGES = 0xffffff
    }

    public enum X509PrivateKeyExportFlags
    {
        XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 0x2
    }

    [Flags]
    public enum X509KeyUsageFlags
    {
        XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE = 0x20,
        XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE = 0x80
    }

    /// <summary>
    /// CertEnroll is not part of the real library and only builds the exception that each stubbed
    /// method throws.
    /// </summary>
    internal static class CertEnroll
    {
        internal static PlatformNotSupportedException NotSupported()
        {
            return new PlatformNotSupportedException("certenroll ist Teil von Windows und steht in diesem Build nicht zur Verfügung.");
        }
    }

    public class CX509PrivateKey
    {
        /// <summary>
        /// Plain fields stand here for the real object's COM properties.
        /// </summary>
        public string ProviderName;
        public int Length;
        public X509KeySpec KeySpec;
        public X509PrivateKeyUsageFlags KeyUsage;
        public X509PrivateKeyExportFlags ExportPolicy;
        public bool MachineContext;

        public void Create()
        {
            throw CertEnroll.NotSupported();
        }

        public void Delete()
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX500DistinguishedName
    {
        public void Encode(string name, X500NameFlags flags)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CObjectId
    {
        public void InitializeFromValue(string value)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CObjectIds
    {
        public void Add(CObjectId objectId)
        {
            throw CertEnroll.NotSupported();
        }
    }

    /// <summary>
    /// Empty in this stub, whereas the real extension interface carries an object identifier, a
    /// critical flag and the encoded value.
    /// </summary>
    public class CX509Extension
    {
    }

    public class CX509Extensions
    {
        public void Add(CX509Extension extension)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509ExtensionKeyUsage : CX509Extension
    {
        public void InitializeEncode(X509KeyUsageFlags usageFlags)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509ExtensionEnhancedKeyUsage : CX509Extension
    {
        public void InitializeEncode(CObjectIds objectIds)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509Attribute
    {
        public void Initialize(CObjectId objectId, EncodingType encoding, string value)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509Attributes
    {
        public void Add(CX509Attribute attribute)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CCryptAttribute
    {
        public void InitializeFromValues(CX509Attributes attributes)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CCryptAttributes
    {
        public void Add(CCryptAttribute attribute)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509CertificateRequestPkcs10
    {
        public CX500DistinguishedName Subject;
        public CX509Extensions X509Extensions = new CX509Extensions();
        public CCryptAttributes CryptAttributes = new CCryptAttributes();

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext context, CX509PrivateKey privateKey, string templateName)
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509CertificateRequestCertificate : CX509CertificateRequestPkcs10
    {
        public CX500DistinguishedName Issuer;
        public DateTime NotBefore;
        public DateTime NotAfter;

        public void Encode()
        {
            throw CertEnroll.NotSupported();
        }
    }

    public class CX509Enrollment
    {
        public void Initialize(X509CertificateEnrollmentContext context)
        {
            throw CertEnroll.NotSupported();
        }

        public void InitializeFromRequest(CX509CertificateRequestPkcs10 request)
        {
            throw CertEnroll.NotSupported();
        }

        public string CreateRequest(EncodingType encoding)
        {
            throw CertEnroll.NotSupported();
        }

        public void InstallResponse(InstallResponseRestrictionFlags restrictions, string response, EncodingType encoding, string password)
        {
            throw CertEnroll.NotSupported();
        }

        public string CreatePFX(string password, PFXExportOptions exportOptions, EncodingType encoding)
        {
            throw CertEnroll.NotSupported();
        }
    }
}
