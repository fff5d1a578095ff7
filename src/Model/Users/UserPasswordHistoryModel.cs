/*
 * Holds a user's recent password hashes and checks whether a new password repeats any of them.
 * SupplyData loads stored rows and SupplyExtraDatum appends the current hash as history 0. Verify
 * then rehashes the new password with each row's salt and iteration count in parallel. The static
 * builders shift history up by one and delete rows beyond the kept five.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECOPES.Entity;
using ECOPES.Engine.Encryption;
using ECOPES.Model.Extension;

namespace ECOPES.Model.Users;

using static Repository.Manipulations;
using Repository;

public class UserPasswordHistoryModel : IBaseModel<UserPasswordHistory, UserPasswordHistoryModel>
{
	private List<UserPasswordHistory> _data;

	private const int HISTORY_COUNT = 5,
		PASSWORD_BIT_LENGTH = 512;

	private static readonly string[] PROPERTY_NAMES_TRANSFER = ["saltPassword", "iteration", "passwordHash"];

	/// <summary>
	/// Keeps history 0 through 4. datum throws unless exactly one row has history 0.
	/// </summary>
	public UserPasswordHistory[] data => _data.Where(h => h.history < HISTORY_COUNT).ToArray();
	public UserPasswordHistory datum => _data.Single(h => h.history == 0);

	public static Command InsertCommand(UserPasswordHistory userPasswordHistory) => Command.Create(Upsert<UserPasswordHistory>, null, userPasswordHistory);
	public static Command UpdateCommand(int id) => new(Update<UserPasswordHistory>, $"SET {{history: $.history + 1}} WHERE $.userId = {id}");
	public static Command SelectCommand(int id) => Command.Create(Find<UserPasswordHistory>, $" $.userId = {id} ");
	/// <summary>
	/// With obsoleteOnly, only rows above 4 are deleted, which matches the data filter.
	/// </summary>
	public static Command DeleteCommand(int id, bool obsoleteOnly) => new(Delete<UserPasswordHistory>, $" $.userId = {id} "
		+ (obsoleteOnly ? $" AND $.history > {HISTORY_COUNT - 1} " : ""));

	/// <summary>
	/// Returns true only when no loaded row matches, including rows past the kept five. With no
	/// rows, All gives true. SupplyData must run first.
	/// </summary>
	public async Task<bool> Verify(byte[] newPassword)
	{
		return (await Task.WhenAll(_data.Select(h => Task.Run(() =>
		{
			EncryptionEngine.HashPassword(newPassword, h.saltPassword, h.iteration, PASSWORD_BIT_LENGTH, out var newPasswordHash);
			return !newPasswordHash.SequenceEqual(h.passwordHash);
		})).ToArray())).All(r => r);
	}

	public UserPasswordHistoryModel SupplyData(IEnumerable<object> data)
	{
		_data = [.. data.Cast<UserPasswordHistory>()];
		return this;
	}

	public UserPasswordHistoryModel SupplyExtraDatum(User user)
	{
		// Copies the salt, iteration count and hash from the user into a row with history 0.
		var datum = user.CopyPropertiesTo(new UserPasswordHistory() { userId = user.id, history = 0 }, PROPERTY_NAMES_TRANSFER);

		_data.Add(datum);

		return this;
	}
}
