/*
 * Provides a web client that trusts a CA certificate embedded as a manifest resource, along with
 * serializable test definitions and a view model for per-address results. The static constructor
 * reads the bundled certificate once and registers a certificate validation callback. That
 * callback accepts certificates with no policy errors. Otherwise it accepts only chain errors, and
 * only when the chain, rebuilt with the bundled authority, ends at that authority. GetWebRequest
 * attaches the same certificate to each request when it was loaded.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NetworkTestTool
{
    public class SSLWebClient : WebClient
    {
        /// <summary>
        /// Size of the buffer the bundled certificate is read into; the single Read fills at most
        /// this many bytes.
        /// </summary>
        private static readonly int MaximumCertificateLength = 10240;
        /// <summary>
        /// Stays null when the read returned no bytes; then validation falls back to rejection and
        /// requests carry no client certificate.
        /// </summary>
        private static byte[] CertificateData = null;

        static SSLWebClient()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            // First throws when no resource name contains "CAfile.crt", which makes type
            // initialization fail.
            var resourceName = executingAssembly.GetManifestResourceNames().First(x => x.Contains("CAfile.crt"));
            var length = 0;
            var buffer = new byte[MaximumCertificateLength];

            using (var fs = executingAssembly.GetManifestResourceStream(resourceName))
            {
                length = fs.Read(buffer, 0, MaximumCertificateLength);
            }

            if(length > 0)
            {
                CertificateData = new byte[length];
                Buffer.BlockCopy(buffer, 0, CertificateData, 0, length);
            }

            // ServicePointManager is process-wide, so every HTTPS request in the process, not only
            // this client's, passes through ValidateRemoteCertificate.
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
        }

        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (error == SslPolicyErrors.None)
            {
                return true;
            }

            Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'",
                cert.Subject,
                error.ToString());

            return IsIssuedByBundledAuthority(cert, error);
        }

        private static bool IsIssuedByBundledAuthority(X509Certificate cert, SslPolicyErrors error)
        {
            if (CertificateData == null || cert == null)
            {
                return false;
            }

            // Any flag besides chain errors rejects; for example, RemoteCertificateChainErrors
            // combined with RemoteCertificateNameMismatch leaves the name-mismatch bit set, so the
            // method returns false.
            if ((error & ~SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                return false;
            }

            var authority = new X509Certificate2(CertificateData);
            var customChain = new X509Chain();
            customChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // Lets Build succeed when the root is the bundled authority rather than one in the
            // system store; the thumbprint comparison below then requires the chain to end at that
            // exact authority.
            customChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            customChain.ChainPolicy.ExtraStore.Add(authority);

            if (!customChain.Build(new X509Certificate2(cert)))
            {
                return false;
            }

            var root = customChain.ChainElements[customChain.ChainElements.Count - 1].Certificate;
            return string.Equals(root.Thumbprint, authority.Thumbprint, StringComparison.OrdinalIgnoreCase);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            if (CertificateData != null)
            {
                // The cast requires the address to yield an HttpWebRequest, as with http and https
                // URIs.
                var request = (HttpWebRequest)base.GetWebRequest(address);
                var certificate = new X509Certificate(CertificateData);
                
                var expDate = certificate.GetExpirationDateString();

                request.ClientCertificates.Add(certificate);

                return request;
            }
            else
            {
                return base.GetWebRequest(address);
            }
        }
    }

    [DataContract]
    [System.Serializable]
    public class NetworkTestModel
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public NetworkTypes NetworkType { get; set; }

        [DataMember]
        public List<string> Addresses { get; set; }
    }

    public class NetworkResultsVM : ViewModelBase
    {
        string _address = "";
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                // Setters raise change notifications only when the value differs, so reassigning
                // the same value is silent.
                if (value != _address)
                {
                    _address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        /// <summary>
        /// A new result reads as available, with the message "Success", until a test sets
        /// otherwise.
        /// </summary>
        bool? _isAvailable = true;
        public bool? IsAvailable
        {
            get
            {
                return _isAvailable;
            }
            set
            {
                if (value != _isAvailable)
                {
                    _isAvailable = value;
                    OnPropertyChanged("IsAvailable");
                }
            }
        }

        TimeSpan _processTime = TimeSpan.Zero;

        public TimeSpan ProcessTime
        {
            get
            {
                return _processTime;
            }
            set
            {
                if (value != _processTime)
                {
                    _processTime = value;
                    OnPropertyChanged("ProcessTime");
                }
            }
        }

        string _errorMessage = "Success";
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }
    }
}
