/*
 * Positional record with a token, name, role and verified flag for a login.
 */
namespace Belbero.Contracts;

public record LoginResult(string Token, string Name, string Role, bool Verified);
