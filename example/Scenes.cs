// The scenes that Godot would load from .tscn files, built in code with the project's own classes.
// The start (Program.cs) and the tests both build them from here.
using Godot;

/// <summary>
/// Builds each scene as a tree of nodes through the Add, Body and Shape helpers at the bottom. Node
/// names and child order count, because Program.cs and the scripts find nodes by path or index. The
/// caller puts the world into the tree afterwards, so no _Ready runs while it is being built.
/// </summary>
public static class Scenes
{
	public const string GroundTilePath = "res://Assets/objects/GroundTile.tscn";
	public const string BulletPath = "res://Assets/objects/Bullet.tscn";
	public const string MusicPath = "res://Assets/sounds/music/Phat Phrog Studios - In The Drift - Loop.wav";

	/// <summary>The game: the noise-made map, the player with two weapons, enemies, HUD and music.</summary>
	public static Node MainScene()
	{
		new PackedScene(GroundTile).TakeOverPath(GroundTilePath);
		new PackedScene(() => new bullet { Name = "Bullet" }).TakeOverPath(BulletPath);
		// Program.cs reads Map, Objects and HUD/FPS under this root by name.
		var world = new WorldNode { Name = "world" };
		Add(Add(world, "Map", new Node3D()), "MapTileGenerator", new MapTileGenerator());
		var objects = Add(world, "Objects", new Node3D());
		Player(objects);
		var enemies = Add(objects, "Enemies", new Node3D());
		Body(enemies, "BoomBot", new BoomBot(), new Vector3(-20, 1, -20), 8);
		enemies.AddChild(Walker(new Vector3(30, 1, 30)));
		var target = Body(enemies, "Target", new EnemieBase(), new Vector3(0, 1, -30), 8);
		// The Colliders box sits 0.6 in front of the target, on layer value 8 like the enemies.
		// selfHealth and armored are set by name, which reaches private fields too.
		var colliders = Add(target, "Colliders", new Colliders { CollisionLayer = 8 }, new Vector3(0, 0, 0.6f));
		colliders.Set("selfHealth", 20f);
		colliders.Set("armored", true);
		Shape(colliders, Box(4, 4, 1));
		var spawner = Add(enemies, "Spawner", new Spawner());
		spawner.Set("EnemieScenes", new[] { new PackedScene(() => Walker(Vector3.Zero)) });
		spawner.Set("EnemiePrices", new[] { 5 });
		Floor(world);
		var hud = Add(world, "HUD", new Node());
		var fps = Add(hud, "FPS", new FPScounter { Size = new Vector2(40, 20) });
		fps.Set("UV", new Vector2(1, 0));
		fps.Set("sizeTrimX", true);
		var crosshair = Add(hud, "Crosshair", new UiPositioner { Size = new Vector2(16, 16) });
		crosshair.Set("UV", new Vector2(0.5f, 0.5f));
		var music = Add(world, "Music", new soundController { Stream = GD.Load<AudioStreamWav>(MusicPath), Autoplay = true });
		// finished is wired to the player's own Loop method by name, so a renamed Loop only shows
		// up as an error line when the stream ends.
		music.Connect("finished", music, "Loop");
		return world;
	}

	/// <summary>The test arena: a plain player and the other enemies and props that need a place in a scene.</summary>
	public static Node ArenaScene()
	{
		var world = new Node3D { Name = "world" };
		Floor(world);
		// The wall box is 8 by 4 by 1 and centred at y 1, so it spans y -1 to 3 on a floor whose
		// top face is at y 0.
		Body(world, "Wall", new StaticBody3D(), new Vector3(0, 1, -12), 2, Box(8, 4, 1));
		var objects = Add(world, "Objects", new Node3D());
		var player = Add(objects, "Player", new PlayerMovement { CollisionLayer = 5 }, new Vector3(0, 1, 0));
		player.AddToGroup("hear");
		CameraRig(Add(player, "CameraBase", new CameraBaseController()), new Camera3D());
		Add(player, "Model", new Node3D());
		Add(player, "Capsule", new CollisionShape3D { Shape = new CapsuleShape3D() }, new Vector3(0, 0.1f, 0));
		// The player's hitbox is the sender, dealing 5 within radius 1.5. The follower's hitbox
		// keeps its defaults, and both are wired to their own handlers just below.
		var sender = Add(player, "Hitbox", new hitbox());
		sender.Set("sender", true);
		sender.Set("dmg", 5f);
		Shape(sender, new SphereShape3D { Radius = 1.5f });

		var follower = Body(objects, "Follower", new Follower(), new Vector3(-15, 1, 5), 8);
		var receiver = Add(follower, "Hitbox", new hitbox());
		Shape(receiver, new SphereShape3D());
		foreach (var box in new[] { sender, receiver })
		{
			box.Connect("area_entered", box, "OnAreaEntered");
			box.Connect("body_entered", box, "OnBodyEntered");
		}
		var feet = Add(follower, "Feet", new targetHolder());
		Add(feet, "FootL", new Marker3D(), new Vector3(0.3f, -0.9f, 0));
		Add(feet, "FootR", new Marker3D(), new Vector3(-0.3f, -0.9f, 0));
		Add(follower, "Step", new IK_target(), new Vector3(0, -0.9f, -0.3f)).TopLevel = true;
		Body(objects, "Digger", new Digger(), new Vector3(10, 5, -5), 8);
		Add(Body(objects, "PAenemie", new PAenemieTest(), new Vector3(15, 1, 15), 8), "Tail", new PAenemiePart(), new Vector3(0, 0, 1.5f));
		var turret = Add(objects, "Turret", new EnemieWeaponBase(), new Vector3(10, 1, 10));
		Add(turret, "Base", new Node3D());
		// Rotating the cylinder 90 degrees about X turns its length, which runs along Y, onto the
		// Z axis that the fire point and ray look down.
		Add(turret, "Lazer", new MeshInstance3D { Mesh = new CylinderMesh { Material = new StandardMaterial3D() }, RotationDegrees = new Vector3(90, 0, 0) });
		Add(Add(turret, "FirePoint", new Node3D(), new Vector3(0, 0, -0.5f)), "Ray", new RayCast3D { TargetPosition = new Vector3(0, 0, -50) });
		Add(objects, "LazerPointer", new LazerPointer(), new Vector3(2, 1, -2));
		Body(objects, "Throwable", new ThrowableGrabber { Velocity = new Vector3(4, 3, 0) }, new Vector3(-5, 3, -5), 8, new SphereShape3D());
		// At the start the player, at (0, 1, 0), is 20 from this centre, which is inside the
		// radius of 25.
		var ear = Add(objects, "NoiceArea", new noiceArea(), new Vector3(0, 1, -20));
		Shape(ear, new SphereShape3D { Radius = 25 });
		ear.Connect("body_entered", ear, "OnBodyEntered");
		ear.Connect("body_exited", ear, "OnBodyExited");
		var clothAnchor = Add(objects, "ClothAnchor", new Marker3D(), new Vector3(-3, 2, 3));
		Add(clothAnchor, "Cloth", new clothFollower());
		Add(Add(objects, "Cape", new Node3D(), new Vector3(3, 2, 3)), "Joint", new clothJoint { ConstantForce = new Vector3(1, 0, 0) }, new Vector3(0, -0.5f, 0));
		var clothRoot = Add(clothAnchor, "ClothRoot", new clothTarget(), new Vector3(0, 0, 1));
		clothRoot.AddToGroup("root");
		Add(Add(clothRoot, "Link", new Node3D()), "ClothTip", new clothTarget(), new Vector3(0, -0.5f, 0));
		Add(objects, "Grass", new MultiMeshStart { Multimesh = new MultiMesh { InstanceCount = 3 } });
		Add(objects, "Rock", new prepareMesh { Mesh = new SphereMesh() }, new Vector3(20, 0, 0));
		Add(objects, "Terrain", new NoiceArrayCollision());
		return world;
	}

	/// <summary>
	/// A ground tile is a plane mesh with a ShaderMaterial plus a Bounds area on layer 16, with
	/// mask 0 and monitoring off. The area never watches anything itself and is only found by areas
	/// that mask 16, such as the player's CollisionActivator. Its 100 by 50 by 100 box is raised by
	/// 25, so it spans y 0 to 50 above the tile.
	/// </summary>
	private static Node GroundTile()
	{
		var tile = new MapTile { Name = "GroundTile" };
		Add(tile, "Mesh", new MeshInstance3D { Mesh = new PlaneMesh { Material = new ShaderMaterial() } });
		Shape(Add(tile, "Bounds", new Area3D { CollisionLayer = 16, CollisionMask = 0, Monitoring = false }), Box(100, 50, 100), new Vector3(0, 25, 0));
		return tile;
	}

	private static void Player(Node objects)
	{
		var player = Add(objects, "Player", new PlayerEnvirement { CollisionLayer = 5 }, new Vector3(0, 1, 0));
		CameraRig(Add(player, "CameraBase", new CameraController()), new CameraFx());
		var weapon = Add(Add(player, "WeaponHolder", new weaponHolder()), "Weapon", new WeaponBase());
		Weapon(weapon, "Rifle");
		// The shotgun overrides the component's exported defaults by name, while the rifle keeps
		// all of them. Set converts a value such as the int 6 to the member's own type.
		Weapon(weapon, "Shotgun", ("TypeName", "shotgun"), ("singleHanded", true), ("canHold", false), ("magazineSize", 6),
			("bulletsPerShot", 8), ("spread", 0.03f), ("fireRate", 0.8f), ("reloadTime", 2f), ("weight", 6f), ("weaponFov", 45f),
			("WeaponPower", WeaponComponent.PowerTypes.power));
		Add(weapon, "BackAnchor", new Node3D { RotationDegrees = new Vector3(0, 0, 80) }, new Vector3(0.3f, 0.1f, 0.4f));
		Add(weapon, "IKtarget_FrontHand", new Marker3D(), new Vector3(0.1f, 0, -0.4f));
		Add(weapon, "IKtarget_BackHand", new Marker3D(), new Vector3(0, -0.05f, 0.1f));
		Add(player, "Capsule", new CollisionShape3D { Shape = new CapsuleShape3D() }, new Vector3(0, 0.1f, 0));

		var animation = Add(player, "Animation", new AnimationController());
		var legSkeleton = Add(Add(Add(animation, "Armature", new Node3D()), "Model", new Node3D()), "Skeleton", new Skeleton3D());
		legSkeleton.AddBone("spine");
		for (int i = 0; i < 4; i++) Add(legSkeleton, "Bone" + i, new Node3D());
		Add(legSkeleton, "RightLegIK", new SkeletonIK3D { Magnet = new Vector3(0, 0, -1) });
		Add(legSkeleton, "LeftLegIK", new SkeletonIK3D { Magnet = new Vector3(0, 0, -1) });
		var legs = Add(animation, "Legs", new legIkController(), new Vector3(0, -0.5f, 0));
		Add(legs, "FootR", new Marker3D(), new Vector3(-0.2f, -0.4f, 0));
		Add(legs, "FootL", new Marker3D(), new Vector3(0.2f, -0.4f, 0));

		var handSkeleton = Add(Add(Add(player, "Body", new Node3D()), "Armature", new Node3D()), "Skeleton", new Skeleton3D());
		weapon.Set("leftHand", Add(handSkeleton, "LeftHandIK", new SkeletonIK3D { Magnet = new Vector3(0.5f, 0, 0.2f) }));
		weapon.Set("rightHand", Add(handSkeleton, "RightHandIK", new SkeletonIK3D { Magnet = new Vector3(-0.5f, 0, 0.2f) }));
		Add(handSkeleton, "HandIK", new IK_controller());
		Add(player, "Head", new headIk(), new Vector3(0, 0.8f, 0));
		// Layer 0 keeps the activator from being found by other areas. Mask 16 lets it see
		// ground-tile Bounds whose origins come within 75 of the player.
		var activator = Add(player, "CollisionActivator", new CollisionActivator { CollisionLayer = 0, CollisionMask = 16 });
		Shape(activator, new SphereShape3D { Radius = 75 });
		activator.Connect("area_entered", activator, "OnAreaEntered");
		activator.Connect("area_exited", activator, "OnAreaExited");
	}

	/// <summary>A weapon: child 1 the mesh over its ammo text, 2 the fire point, 3 the bullet spawner, 4 the laser.</summary>
	private static void Weapon(Node3D weaponBase, string name, params (string, object)[] exports)
	{
		var weapon = Add(weaponBase, name, new WeaponComponent());
		foreach (var (property, value) in exports) weapon.Set(property, value);
		Add(weapon, "Model", new Node3D());
		Add(Add(weapon, "Mesh", new MeshInstance3D()), "AmmoText", new MeshInstance3D { Mesh = new TextMesh() });
		Add(weapon, "FirePoint", new Node3D(), new Vector3(0, 0, -0.6f));
		var spawner = Add(weapon, "BulletSpawner", new bulletSpawner(), new Vector3(0.05f, 0.05f, 0));
		spawner.Set("bulletDirection", new Vector3(1, 1, 0));
		spawner.Set("power", 2f);
		spawner.Set("bulletPath", BulletPath);
		Add(weapon, "Lazer", new MeshInstance3D { Mesh = new CylinderMesh(), RotationDegrees = new Vector3(90, 0, 0) });
		weapon.Set("frontHand", Add(weapon, "FrontHand", new Marker3D(), new Vector3(0, -0.05f, -0.4f)));
		weapon.Set("backHand", Add(weapon, "BackHand", new Marker3D(), new Vector3(0, -0.05f, 0.05f)));
	}

	/// <summary>
	/// The walker is built without a parent, since Body skips AddChild for null, so the same code
	/// serves the placed walker and the spawner's factory. Its Reinforcements area, mask 8 and
	/// radius 10, reports objects on the enemy layer to the walker's own handlers.
	/// </summary>
	private static EnemieWalker Walker(Vector3 position)
	{
		var walker = Body(null, "Walker", new EnemieWalker(), position, 8);
		var reinforcements = Add(walker, "Reinforcements", new Area3D { CollisionLayer = 0, CollisionMask = 8 });
		Shape(reinforcements, new SphereShape3D { Radius = 10 });
		reinforcements.Connect("body_entered", walker, "OnEnemieEntered");
		reinforcements.Connect("body_exited", walker, "OnEnemieExited");
		return walker;
	}

	/// <summary>Camera base: child 0 holds [camera spot, look point], child 1 is the virtual camera over the camera.</summary>
	private static void CameraRig(Node3D cameraBase, Camera3D camera)
	{
		var holder = Add(cameraBase, "Positions", new Node3D());
		Add(holder, "CameraSpot", new Node3D(), new Vector3(0, 0.5f, 3));
		Add(holder, "LookPoint", new Node3D(), new Vector3(0, 0, -10));
		Add(Add(cameraBase, "VirtualCamera", new Node3D()), "Camera", camera);
	}

	/// <summary>
	/// The floor is a 400 by 10 by 400 box centred at y -5, so its top face is at y 0. Its layer is
	/// 1, which matches the default mask of character bodies.
	/// </summary>
	private static void Floor(Node world) => Body(world, "Floor", new StaticBody3D(), new Vector3(0, -5, 0), 1, Box(400, 10, 400));

	/// <summary>
	/// Names, places and layers a collision object and gives it one Shape child, a default
	/// CapsuleShape3D when no shape is passed. With a null parent, adding the body is left to the
	/// caller.
	/// </summary>
	private static T Body<T>(Node parent, string name, T body, Vector3 position, uint layer, Shape3D shape = null) where T : CollisionObject3D
	{
		body.Name = name;
		body.Position = position;
		body.CollisionLayer = layer;
		Shape(body, shape ?? new CapsuleShape3D());
		parent?.AddChild(body);
		return body;
	}

	/// <summary>
	/// Position is always assigned on a Node3D, so a Position set in the object initializer is
	/// replaced by the argument, which is zero by default; a rotation from the initializer stays.
	/// The node comes back with the type it was passed in, so calls can nest.
	/// </summary>
	private static T Add<T>(Node parent, string name, T node, Vector3 position = default) where T : Node
	{
		node.Name = name;
		if (node is Node3D spatial) spatial.Position = position;
		parent.AddChild(node);
		return node;
	}

	private static void Shape(Node3D parent, Shape3D shape, Vector3 position = default) =>
		Add(parent, "Shape", new CollisionShape3D { Shape = shape }, position);

	/// <summary>
	/// Size is the full size, so Box(4, 4, 1) gives half extents of 2, 2 and 0.5 to the physics.
	/// </summary>
	private static BoxShape3D Box(float x, float y, float z) => new() { Size = new Vector3(x, y, z) };
}
