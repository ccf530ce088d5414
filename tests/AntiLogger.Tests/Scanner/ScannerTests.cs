using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using AntiLoggerNetwork;
using AntiLoggerScanner;
using AntiLoggerScanner.Helper;
using Xunit;

namespace AntiLogger.Tests.Scanner
{
    public class ScannerTests
    {
        [Fact]
        public void WhitelistIsDownloadedFromTheSetServerAndIsNullWhenItAnswersAnErrorOrNothing()
        {
            using var folder = new TempFolder();
            // Port 0 lets the system choose a free port, which is then released so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var server = new WhitelistServer.WhitelistServer($"http://127.0.0.1:{port}/", folder.Path);
            server.Start();
            // The service reads the server address from this variable. The old value is put back
            // in finally so other tests see it unchanged.
            string saved = Environment.GetEnvironmentVariable("ANTILOGGER_WHITELIST_SERVER");
            Environment.SetEnvironmentVariable("ANTILOGGER_WHITELIST_SERVER", $"http://127.0.0.1:{port}");
            try
            {
                var service = new WhitelistService(folder.Log);

                // No whitelist.json exists yet, so the server answers 404 and the result is null.
                Assert.Null(service.GetWhitelist());

                // A JSON array of names becomes the list, in the same order.
                folder.Write("whitelist.json", "[\"notepad.exe\", \"code.exe\"]");
                Assert.Equal(new List<string> { "notepad.exe", "code.exe" }, service.GetWhitelist());

                // An empty body gives null rather than an empty list.
                folder.Write("whitelist.json", "");
                Assert.Null(service.GetWhitelist());
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANTILOGGER_WHITELIST_SERVER", saved);
            }
        }

        [Fact]
        public void CertificateChainProblemsAreClassifiedByHowDangerousTheyAre()
        {
            // An expired self-signed certificate raises both UntrustedRoot and NotTimeValid. The
            // untrusted root is rated High, the expiry only Low.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=AntiLogger Test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var expiredSelfSigned = request.CreateSelfSigned(DateTimeOffset.Now.AddYears(-2), DateTimeOffset.Now.AddYears(-1));

            var gaps = new CertificateHelper(null).GetCertificateErrors(expiredSelfSigned);

            Assert.Equal(ThreatClassification.High, gaps.Single(g => g.StatusFlag == X509ChainStatusFlags.UntrustedRoot).Potential);
            Assert.Equal(ThreatClassification.Low, gaps.Single(g => g.StatusFlag == X509ChainStatusFlags.NotTimeValid).Potential);
        }

        [Fact]
        public async System.Threading.Tasks.Task ProcessScanFinishesOnceAfterACancelAndSkipsTheProgramsOwnProcess()
        {
            var progress = new List<int>();
            int finished = 0, singleFinished = 0, found = 0;
            var service = new ScanService(null, null, new Whitelist())
            {
                UpdateProgress = (type, percent) => progress.Add(percent),
                FoundEntry = entry => found++,
                FinishScan = type => finished++,
                FinishSingleScan = type => singleFinished++
            };

            // The token is already cancelled, so progress reports only 0 and FinishScan runs
            // exactly once.
            await service.ScanProcesses(new CancellationToken(true), true, true, true);
            // The program's own process is skipped: FinishSingleScan fires, but FoundEntry never
            // does.
            await service.ScanProcess(Process.GetCurrentProcess(), true, true, true);

            Assert.Equal(new[] { 0 }, progress);
            Assert.Equal(1, finished);
            Assert.Equal(1, singleFinished);
            Assert.Equal(0, found);
        }
    }
}
