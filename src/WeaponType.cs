/// <summary>
/// Weapon categories with explicit values zero to eight, NONE being the default.
/// </summary>
public enum WeaponType {
	NONE = 0,
	ONEHANDED = 1,
	SPEAR = 2,
	HAMMER = 3,
	CLAYMORE = 4,
	BOW = 5,
	CROSSBOW = 6,
	SHIELD = 7,
	ARROW = 8
}
