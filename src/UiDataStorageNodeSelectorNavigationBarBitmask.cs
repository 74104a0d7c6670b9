using DallaVo.PersistantStorage;
using DallaVo.Ui;

/// <summary>
/// The Ui data storage node navigation bar bitmask.
/// </summary>
public class UiDataStorageNodeSelectorNavigationBarBitmask : UiDataStorageNodeSelectorBitmaskEnumeration<UiDataStorageNodeSelectorNavigationBarBitmask.ButtonId> {

	/// <summary>
	/// The Button Id.
	/// </summary>
	public enum ButtonId {
		None			= 0,
		/// <summary>
		/// Bit 1, value 2, has no button because the shifts skip from 0 to 2.
		/// </summary>
		NoAds			= 1 << 0,	// 0b000000001
		Leaderboards	= 1 << 2,	// 0b000000100
		Like			= 1 << 3,	// 0b000001000
		Upload			= 1 << 4,	// 0b000010000
		Rate			= 1 << 5,	// 0b000100000
		StoreBasic		= 1 << 6,	// 0b001000000
		StorePremium	= 1 << 7,	// 0b010000000
		StoreEnvironment= 1 << 8,	// 0b100000000
		Reward			= 1 << 9,	// 0b1000000000
		Settings		= 1 << 10,	// 0b10000000000
		StoreCombined	= 1 << 11,	// 0b100000000000
		StoreSpecial	= 1 << 12,	// 0b1000000000000
		/// <summary>
		/// 8191 is 2^13 - 1, bits 0 to 12, so All also sets the unassigned bit 1.
		/// </summary>
		All				= 8191,		// 0b1111111111111
	}
}
