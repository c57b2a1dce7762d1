/*
 * Positional record combining username, recovery code and the new password to set.
 */
namespace Belbero.Contracts;

public record RecoverRequest(string Username, string RecoveryCode, string NewPassword);
