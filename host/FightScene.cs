// Fighting: the sword and the grappling hook in hand, the sharks and their spawner, the kraken and its zone.
using System.Linq;
using Mirror;
using UnityEngine;
using static Scenes;

public static class FightScene
{
    // The shark and kraken prefabs of the scene last built (the debug console spawns them).
    public static GameObject SharkPrefab { get; private set; }
    public static GameObject KrakenPrefab { get; private set; }

    // The sword: its blade "lam", the dash burst, and the Animator with the three swings of the combo.
    public static ItemTool Sword(GameObject tool)
    {
        Child("lam", tool.transform, new Vector3(0f, 0f, 0.8f));
        var vfx = Child("DashVFX", tool.transform, Vector3.zero);
        Child("Burst", vfx.transform, Vector3.zero).AddComponent<ParticleSystem>();
        var clips = new[] { 5.5f, 5.5f, 4.5f }.Select((len, i) => new AnimationClip { name = "attack" + (i + 1), length = len }).ToArray();
        tool.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
        tool.AddComponent<SwordSwings>();
        var sword = tool.AddComponent<Sword>();
        // The bodies weigh 1 kg here: 0.42 a physics step carries a dash over a metre, not off the deck (from the
        // spawn, its edge ahead is 1.5 m away).
        sword.dashImpulse = 0.42f;
        Fields.Set(sword, "dashVFX", vfx.AddComponent<DashVFX>());
        return sword;
    }

    // The hook: its rope and the point it leaves from; it catches on anything of the Default layer within 50 m.
    public static ItemTool Grapple(GameObject tool)
    {
        tool.AddComponent<LineRenderer>();
        var hook = tool.AddComponent<GrapplingLauncher>();
        hook.grappableLayer = LayerMask.GetMask("Default");
        hook.shootPoint = Child("ShootPoint", tool.transform, new Vector3(0f, 0f, 0.5f)).transform;
        return hook;
    }

    public static void BuildScene()
    {
        // A rock off the port side to hook onto, standing 8 m out of the water.
        var rock = Child("Rock", null, new Vector3(-12f, 4f, 0f));
        rock.AddComponent<BoxCollider>().size = new Vector3(2f, 8f, 2f);

        GameObject shark, kraken;
        using (Engine.Assets())
        {
            // A shark 3 m long that dies from one full combo (3 × 20).
            shark = new GameObject("Shark");
            shark.AddComponent<NetworkIdentity>();
            shark.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 3f);
            shark.AddComponent<Rigidbody>();
            Child("Model", shark.transform, Vector3.zero).AddComponent<Animator>();
            Fields.Set(shark.AddComponent<Shark>(), "maxHp", 60f);

            // A kraken tentacle: its body, the bone that strikes (3 m up; damped while resting) and the tip that grabs.
            kraken = new GameObject("Kraken");
            kraken.AddComponent<NetworkIdentity>();
            kraken.AddComponent<CapsuleCollider>().height = 6f;
            var bone = Child("AttackBone", kraken.transform, new Vector3(0f, 3f, 0f));
            var tip = Child("GrabTip", bone.transform, new Vector3(0f, 0f, 4f));
            var tentacle = kraken.AddComponent<Kraken>();
            Fields.Set(tentacle, "attackBone", bone.transform);
            Fields.Set(tentacle, "GrabbingBone", tip.transform);
            Fields.Set(tentacle, "dampedTransform", bone.AddComponent<UnityEngine.Animations.Rigging.DampedTransform>());
            tentacle.root = kraken;
        }
        SharkPrefab = shark;
        KrakenPrefab = kraken;
        // Off the boat's stern, in the open water; a dead shark comes back after 20 s.
        var spawner = Child("SharkSpawner", null, new Vector3(0f, -4f, -15f));
        spawner.AddComponent<NetworkIdentity>();
        var sharks = spawner.AddComponent<SharkSpawner>();
        Fields.Set(sharks, "sharkPrefab", shark.GetComponent<Shark>());
        Fields.Set(sharks, "respawnDelay", 20f);
        Fields.Set(sharks, "maxSharks", 2);
        Fields.Set(sharks, "spawnCheckInterval", 60f);

        // Two fish by the shark spawner, 3 to 6 m down: each circles 10 m around where it starts at 2 m/s, between 2 and 8 m
        // under the surface, and flees (6 m/s) from a player inside 20 m; they steer clear of the rock and the hull (Default).
        foreach (var at in new[] { new Vector3(4f, -3f, -18f), new Vector3(-4f, -6f, -24f) })
        {
            var fish = Child("Fish", null, at);
            fish.AddComponent<NetworkIdentity>();
            var f = fish.AddComponent<Fish>();
            f.wallLayer = LayerMask.GetMask("Default");
            f.groundLayer = 0;
        }

        // A lone kraken 40 m off port, and the boss zone on the boat's course before the wind (north-east, past the
        // island), ringing it with four tentacles (4 m out, 3 m down).
        var lone = Object.Instantiate(kraken, new Vector3(-40f, -1f, 0f), Quaternion.identity);
        lone.name = "Kraken";
        var zone = Child("KrakenZone", null, new Vector3(45f, 0f, 30f));
        zone.AddComponent<NetworkIdentity>();
        var boss = zone.AddComponent<TriggerZoneKraken>();
        Fields.Set(boss, "krakenPrefab", kraken.GetComponent<Kraken>());
        Fields.Set(boss, "triggerHalfExtents", new Vector2(20f, 20f));
        // The ring stands 4 m from the boat, clear of its hull: the bones (at the surface) reach the boat (5 m) and a player
        // on the deck near them (3 m).
        Fields.Set(boss, "spawnRadius", 4f);
    }
}

// Stands in for the sword's animator controller: "HasAttacked" plays the clip "attack" + CurrentAttack,
// sped up as its state is, and sends the clip's events to the sword.
public class SwordSwings : MonoBehaviour
{
    public float speed = 8f;
    AnimationClip clip;
    float time;

    void Update()
    {
        var anim = GetComponent<Animator>();
        if (anim.GetBool("HasAttacked"))
        {
            anim.ResetTrigger("HasAttacked");
            clip = anim.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == "attack" + anim.GetInteger("CurrentAttack"));
            time = 0f;
        }
        if (clip == null) return;
        float from = time;
        time += Time.deltaTime * speed;
        foreach (var e in clip.events.Where(e => e.time >= from && e.time < time)) SendMessage(e.functionName);
        if (time >= clip.length) clip = null;
    }
}
