/*
 * Holds a weapon's tunable stats and shows its ammo count on a 3D text mesh. On ready it fills the
 * magazine, finds the text mesh and laser mesh by child index, and writes "current/max"; ammoCheck
 * rewrites that text, then textError may corrupt one character.
 */
using Godot;

public partial class WeaponComponent : Node3D
{
	[Export]
	public int magazineSize = 30;
	public int curAmmo;
	[Export]
	public float weight = 4.0f;
	[Export]
	public float fireRate = 0.15f;
	[Export]
	public float dmg = 10f;
	[Export]
	public float reloadTime = 3.0f;
	[Export]
	public float recoilX = 35f;
	[Export]
	public float recoilY = 35f;
	[Export]
	public float recoilBack = 15f;
	[Export]
	public bool singleHanded = false;
	[Export]
	public float spread = 0.01f;
	[Export]
	public float jamChancePercentage = 0.1f;
	[Export]
	public float jamTime = 4.0f;
	[Export]
	public float maxRange = 100.0f;
	[Export]
	public float weaponFov = 60.0f;
	[Export]
	public int ammoConsumption = 1;
	[Export]
	public bool canHold = true;

	[Export]
	public int bulletsPerBurst = 1;
	[Export]
	public float burstTimer = 0.05f;
	[Export]
	public float[] burstRecoilModifier = { 0.3f, 2.0f };
	[Export]
	public int bulletsPerShot = 1;

	[Export]
	public string TypeName = "assaultRiffle";

	public enum PowerTypes
	{
		piercing,
		power,
		destructive
	}
	[Export]
	public PowerTypes WeaponPower = PowerTypes.piercing;
	public float OverdrivePower = 0f;
	private TextMesh TMesh;
	[Export]
	public Marker3D frontHand;
	[Export]
	public Marker3D backHand;
	public MeshInstance3D lazer;

	private RandomNumberGenerator rng = new RandomNumberGenerator();

	public char[] possibleGliches = new char[] { '#', '@', '%', '&', '\\' };
    public string ammoText;

    public override void _Ready()
    {
        curAmmo = magazineSize;
        // The text mesh must be the mesh of child 1's first child, so scene child order matters; a
        // non-TextMesh there makes this cast throw.
        TMesh = (TextMesh)GetChild(1).GetChild<MeshInstance3D>(0).Mesh;
        ammoText = curAmmo.ToString() + "/" + magazineSize.ToString();
        TMesh.Text = ammoText;
        lazer = GetChild<MeshInstance3D>(4);
    }

    public void ammoCheck()
    {
        ammoText = curAmmo.ToString() + "/" + magazineSize.ToString();
        TMesh.Text = ammoText;
        textError();
    }

    public void textError()
    {
        var chance = rng.Randf();
        // About three calls in four glitch; ammoText keeps the glitch until the next ammoCheck.
        if (chance <= 0.75f)
        {
            var rand = rng.RandiRange(0, ammoText.Length - 1);
            // Remove then Insert at one index swaps a single character, keeping length: "30/30" at
            // index 2 with '#' becomes "30#30".
            ammoText = ammoText.Remove(rand, 1).Insert(rand, possibleGliches[rng.RandiRange(0, possibleGliches.Length - 1)].ToString());
            TMesh.Text = ammoText;
        }
    }

}
