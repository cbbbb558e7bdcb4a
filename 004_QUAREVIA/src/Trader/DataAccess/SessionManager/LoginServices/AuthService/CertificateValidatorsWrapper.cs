/*
 * Installs process-wide wrappers over both ServicePointManager certificate hooks: the validation
 * callback and the legacy ICertificatePolicy. Any server certificate whose subject contains
 * "O=QUAREVIA" is accepted outright. Every other certificate goes to whichever handler was
 * installed before the wrapper, and that previous handler is kept in static fields.
 * UpdateCertificateValidators can be called repeatedly; each hook is replaced only when it is not
 * already the wrapper.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    internal sealed class CertificateValidatorsWrapper: ICertificatePolicy
    {
        /// <summary>
        /// The handlers that were installed before the wrappers; all non-matching certificates are
        /// decided by these.
        /// </summary>
        private static ICertificatePolicy _originalCertificatePolicy;
        private static RemoteCertificateValidationCallback _originalCertificateValidationCallback;

        private static ICertificatePolicy _certificateValidatorWrapper;
        private static RemoteCertificateValidationCallback _certificateValidationCallback;

        public static void UpdateCertificateValidators()
        {
            ILogger logger = ComponentHome<ILogger>.GetComponent();

            // Delegate equality compares target and method, so a new delegate over the same static
            // method equals an installed one. This stops the wrapper from capturing itself as the
            // "original", which would make the fallback call itself.
            if (ServicePointManager.ServerCertificateValidationCallback != new RemoteCertificateValidationCallback(validateServerCertificate))
            {
                logger.Debug("Update ServerCertificateValidationCallback to wrapper");

                _originalCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback;
                _certificateValidationCallback = validateServerCertificate;
                
                ServicePointManager.ServerCertificateValidationCallback = _certificateValidationCallback;
            }

            // On the first call the wrapper field is null, so the policy always gets wrapped.
            // Later calls rewrap only if something else has since replaced the policy.
            if (!ServicePointManager.CertificatePolicy.Equals(_certificateValidatorWrapper))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format("Update CertificatePolicy[{0}] to wrapper", ServicePointManager.CertificatePolicy.GetType().FullName));
                }

                _originalCertificatePolicy = ServicePointManager.CertificatePolicy;
                _certificateValidatorWrapper = new CertificateValidatorsWrapper();

                ServicePointManager.CertificatePolicy = _certificateValidatorWrapper;
            }
        }

        bool ICertificatePolicy.CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            if (isQUAREVIACertificate(certificate, "CertificatePolicy"))
            {
                return true;
            }
            else
            {
                // When no previous policy was captured, the result is true for every certificate.
                return _originalCertificatePolicy == null || _originalCertificatePolicy.CheckValidationResult(srvPoint, certificate, request, certificateProblem);
            }
        }

        private static bool validateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (isQUAREVIACertificate(certificate, "ServerCertificateValidationCallback"))
            {
                return true;
            }
            else
            {
                // With no previous callback, the decision falls back to whether the platform
                // reported no SSL policy errors at all.
                return _originalCertificateValidationCallback == null ? sslPolicyErrors == SslPolicyErrors.None : _originalCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);
            }
        }

        private static bool isQUAREVIACertificate(X509Certificate certificate, string verificatorName)
        {
            ILogger logger = ComponentHome<ILogger>.GetComponent();

            // This is an ordinal, case-sensitive substring test on the whole subject string, not a
            // parse of the organization field.
            if (!string.IsNullOrEmpty(certificate.Subject) && certificate.Subject.Contains("O=QUAREVIA"))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format("Certificate with subject [{0}] has passed verification at {1} ", certificate.Subject, verificatorName));
                }

                return true;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("Certificate with subject [{0}] will be sent to external {1}", certificate.Subject, verificatorName));
            }

            return false;
        }
    }
}
