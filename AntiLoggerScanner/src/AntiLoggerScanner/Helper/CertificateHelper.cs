using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace AntiLoggerScanner.Helper
{
    internal class CertificateHelper
    {
        private readonly IAbLog _log;

        public CertificateHelper(IAbLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Liest das Zertifikat aus der übergebene DLL und liefert dieses zurück
        /// </summary>
        /// <param name="filename">Der vollständige Pfad zur DLL</param>
        /// <returns>Das X509Certificate2</returns>
        public X509Certificate2 GetCertificate(string filename)
        {
            // Reads the certificate embedded in the file's Authenticode signature; throws if the
            // file has none.
            return new X509Certificate2(filename);
        }

        /// <summary>
        /// Schaut ob ein gültiges, nicht selbst ausgestelltes Zertifikat vorhanden ist
        /// </summary>
        /// <param name="process">Der Prozess, dessen Hauptmodul geprüft wird</param>
        /// <returns>True wenn gültiges Zertifikat vorhanden, ansonsten False</returns>
        public bool HasValidCertificate(Process process)
        {
            try
            {
                string filename = process.MainModule.FileName;

                using X509Certificate2 cert = GetCertificate(filename);
                // Subject equal to issuer means the certificate is self-issued; such a certificate
                // is treated as untrusted even when Verify succeeds.
                bool selfIssued = cert.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData);

                // Verify builds a chain with default policy, so an expired or unchained
                // certificate also yields false here.
                if (!cert.Verify() || selfIssued)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                _log?.Error($"Error while validating certificate '{process.ProcessName}'", e);

                return false;
            }

            return true;
        }

        public List<CertificateGap> GetCertificateErrors(X509Certificate2 certificate)
        {
            // The return value of Build is ignored; only the per-element status list matters.
            using X509Chain chain = new X509Chain();
            chain.Build(certificate);

            return GetGapInformation(chain.ChainStatus);
        }

        /// <summary>
        /// Generiert die Information welche Lücken das Zertifikat aufweist
        /// </summary>
        /// <param name="errors">Die fehlerhaften Bereiche des Zertifikats</param>
        /// <returns>Die Information welche Lücken das Zertifikat aufweist ALS Liste</returns>
        private List<CertificateGap> GetGapInformation(X509ChainStatus[] errors)
        {
            List<CertificateGap> gaps = new List<CertificateGap>();

            // ChainStatus is empty when the chain built without problems, so the list is then
            // empty too.
            foreach (var item in errors)
            {
                CertificateGap gap = new CertificateGap();
                gap.StatusFlag = item.Status;
                gap.Message = item.Status + " - " + item.StatusInformation;

                // Each status element carries one flag, so equality checks classify it; anything
                // unlisted but not NoError falls through to Low.
                if (item.Status == X509ChainStatusFlags.ExplicitDistrust || item.Status == X509ChainStatusFlags.Revoked ||
                item.Status == X509ChainStatusFlags.UntrustedRoot)
                {
                    gap.Potential = ThreatClassification.High;
                }
                else if (item.Status == X509ChainStatusFlags.CtlNotSignatureValid || item.Status == X509ChainStatusFlags.Cyclic ||
                    item.Status == X509ChainStatusFlags.CtlNotValidForUsage || item.Status == X509ChainStatusFlags.NotSignatureValid ||
                    item.Status == X509ChainStatusFlags.NotValidForUsage)
                {
                    gap.Potential = ThreatClassification.Medium;
                }
                else if (item.Status != X509ChainStatusFlags.NoError)
                {
                    gap.Potential = ThreatClassification.Low;
                }
                else
                {
                    gap.Potential = ThreatClassification.None;
                }

                gaps.Add(gap);
            }

            return gaps;
        }
    }
}
