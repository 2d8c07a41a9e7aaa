/*
 * Sender areas monitor overlaps and, when their enter handlers run, pass their dmg to any entering
 * node with getDmg. Receivers only become monitorable and forward that damage to their parent's
 * GetDamage.
 */
using Godot;

public partial class hitbox : Area3D
{
    [Export]public bool sender;
    [Export]public float dmg;

    public override void _Ready() {
        if(sender) {
            Monitoring = true;
            CollisionLayer = 1;
        }
        else {
            Monitorable = true;
        }
    }

    public void getDmg(float dmg2) {
        // The parent must define GetDamage, as EnemieBase does.
        GetParent().Call("GetDamage", dmg2);
    }

    public void dealDmg(Node node) {
        if(node.HasMethod("getDmg")) {
            node.Call("getDmg", dmg);
        }
    }

    public void OnAreaEntered(Area3D area) {
        if(sender) {
            dealDmg(area);
        }
    }

    public void OnBodyEntered(Node3D body) {
        if(sender) {
            dealDmg(body);
        }
    }
}
