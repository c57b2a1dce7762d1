/*
 * Positional record with the username, password, role, phone and email supplied to create an
 * account.
 */
namespace Belbero.Contracts;

public record CreateAccount(string Username, string Password, string Role, string Phone, string Email);
