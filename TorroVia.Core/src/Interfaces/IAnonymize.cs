/*
 * Per-browser contract for checking and changing user-agent anonymization. The overloads that take
 * link infos and an EventLog also take an event id by reference, which the caller shares across
 * calls.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Models;
using System.Diagnostics;

namespace TorroVia.Core.Interfaces;

public interface IAnonymize
{
    BrowserType BrowserType { get; }
    bool IsActive();
    bool IsInstalled();
    bool IsUserAgentAnonymized();
    bool IsUserAgentAnonymized(List<LinkInfo> linkInfos, EventLog eventLog, ref int eventId);
    bool SetUserAgentAnonymized(bool enabled);
    bool SetUserAgentAnonymized(bool enabled, List<LinkInfo> linkInfos, string sid, EventLog eventLog, ref int eventId);
}
