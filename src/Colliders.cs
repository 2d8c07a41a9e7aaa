using Godot;

public partial class Colliders : Area3D
{
	[Export]
	private float selfHealth;
	[Export]
	private bool armored = false;
	private EnemieBase Parent;
	public override void _Ready()
	{
		Parent = GetParent<EnemieBase>();
	}
	public void GetDmg(float dmg, int dmgType)
	{
		// Power doubles and destructive halves the damage before the armour is considered.
		if (dmgType == (int)WeaponComponent.PowerTypes.power)
			dmg *= 2;
		else if (dmgType == (int)WeaponComponent.PowerTypes.destructive)
			dmg /= 2;
		// Armour lets piercing through and blocks power. Only halved destructive wears the armour
		// down.
		if (armored)
		{
			if (dmgType == (int)WeaponComponent.PowerTypes.piercing)
			{
				TransferDmg(dmg);
				GD.Print("Armor pierced");
			}
			else if (dmgType == (int)WeaponComponent.PowerTypes.destructive)
			{
				selfHealth -= dmg;
				GD.Print("ArmorHealth: " + selfHealth);
				if (selfHealth <= 0)
				{
					armored = false;
					GD.Print("Armor destroyed");
				}
			}
			else
				GD.Print("No damage, armor");
		}
		else
		{
			TransferDmg(dmg);
		}
		GD.Print("Actual dmg: " + dmg);
	}
	public void TransferDmg(float dmg)
	{
		if (!Parent.invincible)
			Parent.health -= dmg;
		GD.Print("EnemieHealth: " + Parent.health);
		if (Parent.health <= 0)
		{
			// The enemy is freed whenever health is at zero or below, even when it is invincible.
			Parent.QueueFree();
		}
	}
}
