// Stand-in for Rhino.Licensing (not served by any registry here), written from the calls in 011 MainModel.
// It really checks the licence: the file must be XML with an enveloped XML signature over the whole
// document that verifies against the given RSA public key; then its data are read and its expiry checked.
// Licence form: <license id="GUID" expiration="UTC date" type="LicenseType" [more attributes]>
//   <name>licensee</name><Signature xmlns="http://www.w3.org/2000/09/xmldsig#">...</Signature></license>
namespace Rhino.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Validates one signed licence file against one RSA public key.
    /// </summary>
    public class LicenseValidator
    {
        private readonly string _publicKey;
        private readonly string _licensePath;
        private Timer _expirationTimer;

        /// <param name="publicKey">The RSA public key as XML (RSAKeyValue).</param>
        /// <param name="licensePath">Path of the licence file.</param>
        public LicenseValidator(string publicKey, string licensePath)
        {
            _publicKey = publicKey;
            _licensePath = licensePath;
            LicenseAttributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Raised when a licence found valid runs out while the program runs.
        /// </summary>
        public event Action<InvalidationType> LicenseInvalidated;

        public DateTime ExpirationDate { get; private set; }

        public LicenseType LicenseType { get; private set; }

        public Guid UserId { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The licence element's attributes other than id, expiration and type.
        /// </summary>
        public IDictionary<string, string> LicenseAttributes { get; private set; }

        /// <summary>
        /// Throws unless the file holds a genuine licence that has not expired. The licence data are
        /// read before the expiry check, so they are available with <see cref="LicenseExpiredException"/>.
        /// </summary>
        public void AssertValidLicense()
        {
            if (!File.Exists(_licensePath))
            {
                throw new LicenseFileNotFoundException("License file not found: " + _licensePath);
            }

            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.Load(_licensePath);
            }
            catch (XmlException ex)
            {
                throw new LicenseNotFoundException("License file is not valid XML", ex);
            }

            if (!HasValidSignature(document))
            {
                throw new LicenseNotFoundException("License signature does not verify against the public key");
            }

            ReadLicense(document.DocumentElement);

            if (ExpirationDate < DateTime.UtcNow)
            {
                throw new LicenseExpiredException("License expired at " + ExpirationDate.ToString("o"));
            }

            WatchExpiration();
        }

        private bool HasValidSignature(XmlDocument document)
        {
            XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1 || string.IsNullOrEmpty(_publicKey))
            {
                return false;
            }

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(_publicKey);
                    var signedXml = new SignedXml(document);
                    signedXml.LoadXml((XmlElement)signatures[0]);

                    // Only a signature over the whole document vouches for the licence data.
                    return signedXml.SignedInfo.References.Count == 1
                        && ((Reference)signedXml.SignedInfo.References[0]).Uri == string.Empty
                        && signedXml.CheckSignature(rsa);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private void ReadLicense(XmlElement license)
        {
            try
            {
                UserId = new Guid(license.GetAttribute("id"));
                ExpirationDate = XmlConvert.ToDateTime(license.GetAttribute("expiration"), XmlDateTimeSerializationMode.Utc);
                LicenseType = (LicenseType)Enum.Parse(typeof(LicenseType), license.GetAttribute("type"), true);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw new RhinoLicensingException("License data are malformed", ex);
            }

            XmlElement name = license["name"];
            Name = name != null ? name.InnerText : null;

            LicenseAttributes.Clear();
            foreach (XmlAttribute attribute in license.Attributes)
            {
                if (attribute.Name != "id" && attribute.Name != "expiration" && attribute.Name != "type")
                {
                    LicenseAttributes[attribute.Name] = attribute.Value;
                }
            }
        }

        private void WatchExpiration()
        {
            if (_expirationTimer != null)
            {
                _expirationTimer.Dispose();
                _expirationTimer = null;
            }

            // A timer reaches about 49 days ahead; a later expiry is caught at a later start.
            double dueMilliseconds = (ExpirationDate - DateTime.UtcNow).TotalMilliseconds;
            if (dueMilliseconds >= uint.MaxValue - 1)
            {
                return;
            }

            _expirationTimer = new Timer(state =>
            {
                var handler = LicenseInvalidated;
                if (handler != null)
                {
                    handler(InvalidationType.TimeExpired);
                }
            }, null, (long)dueMilliseconds, Timeout.Infinite);
        }
    }
}
