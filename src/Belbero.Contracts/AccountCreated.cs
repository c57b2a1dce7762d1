/*
 * Positional record holding a new account's username, role and recovery code, compared by value.
 */
namespace Belbero.Contracts;

public record AccountCreated(string Username, string Role, string RecoveryCode);
