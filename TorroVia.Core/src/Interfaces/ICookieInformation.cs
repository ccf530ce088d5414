/*
 * Read-only view of one stored cookie; Expires is nullable, so a cookie can have no expiry time.
 */
namespace TorroVia.Core.Interfaces;

public interface ICookieInformation
{
    int Id { get; }
    string Host { get; }
    string Name { get; }
    string Path { get; }
    string Value { get; }
    bool IsSecure { get; }
    bool IsHttpOnly { get; }
    DateTime Created { get; }
    DateTime LastAccessed { get; }
    DateTime? Expires { get; }
}
