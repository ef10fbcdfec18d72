using System.Linq;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

public class TrueTrajectoryTests
{
    private readonly GameObject loader;

    public TrueTrajectoryTests()
    {
        // The stand-in scene is static: each test starts from a clean one.
        GameObject.all.Clear();
        Player.m_localPlayer = null;
        // The plug-in builds its line, marker and labels in Awake, which runs inside AddComponent,
        // so they exist before any frame.
        loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<TrueTrajectory.TrueTrajectory>();
    }

    private static GameObject Find(string name) => GameObject.all.First(obj => obj.name == name);
    private static LineRenderer Line => Find("TrajectoryLine").GetComponent<LineRenderer>();
    /// <summary>
    /// Every target from CreatePrimitive is also named "Sphere", but the plug-in's marker is made
    /// in the constructor before any target, so First returns the marker.
    /// </summary>
    private static GameObject Marker => Find("Sphere");
    private static GameObject Label => Find("ImpactLabel");
    private static GameObject Outline(int i) => Find("ImpactLabelOutline" + i);
    /// <summary>
    /// Counts as hidden only if the line is disabled and the marker, the label and all four outline
    /// copies are inactive.
    /// </summary>
    private static bool Hidden => !Line.enabled && !Marker.activeSelf && !Label.activeSelf &&
                                  Enumerable.Range(0, 4).All(i => !Outline(i).activeSelf);

    /// <summary>
    /// Passes when the two points lie less than 0.001 apart.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"{expected} != {actual}");

    private static Player Hold(ItemType type, SkillType skill = SkillType.None)
    {
        var player = new GameObject("Player").AddComponent<Player>();
        player.m_eye = new GameObject("Eye").transform;
        player.m_eye.position = new Vector3(0, 1.6f, 0);
        player.m_aimDir = new Vector3(0, 0, 2);
        player.m_currentWeapon = new ItemDrop.ItemData();
        player.m_currentWeapon.m_shared.m_itemType = type;
        player.m_currentWeapon.m_shared.m_skillType = skill;
        player.m_currentWeapon.m_shared.m_attack.m_projectileVel = 50f;
        Player.m_localPlayer = player;
        return player;
    }

    private static GameObject Target(Vector3 position, string name = null)
    {
        var target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        target.transform.position = position;
        target.transform.localScale = new Vector3(2, 2, 2);
        if (name != null) target.AddComponent<Character>().m_name = name;
        return target;
    }

    /// <summary>
    /// One frame is a single Update call on the plug-in, the only component of the loader.
    /// </summary>
    private void Frame() => loader.SendMessage("Update");

    [Fact]
    public void Load_BuildsHiddenVisuals()
    {
        // The arc has 40 points, so index 39 is its last point.
        Assert.Equal(40, Line.positionCount);
        Assert.True(Hidden);
        // The marker's collider is switched off, so the plug-in's own ray cannot hit the marker.
        Assert.False(Marker.GetComponent<Collider>().enabled);
        Assert.Equal(Color.red, Marker.GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void Arc_FallsUnderGravityAndDragFromTheEye()
    {
        Hold(ItemType.Bow);
        // Below the line of sight: only a falling arc reaches it.
        Target(new Vector3(0, -1.7f, 40));
        Frame();
        Assert.True(Line.enabled);
        Assert.True(Marker.activeSelf);
        Near(new Vector3(0, 1.6f, 0), Line.positions[0]);
        Near(new Vector3(0, 1.5755f, 2.4975f), Line.positions[1]);
        // From the eye, point 1 is 2.4975 m ahead and 0.0245 m lower, and point 39 is 18.87 m
        // lower.
        Near(new Vector3(0, -17.2705f, 95.5745f), Line.positions[39]);
    }

    [Fact]
    public void ImpactMarker_OnFirstHit_HidesLabelOffCreatures_HidesAllWithNoHit()
    {
        Hold(ItemType.Bow);
        var creature = Target(new Vector3(0, 1, 20), "Deer");
        Frame();
        Assert.True(Label.activeSelf);
        // The rock at z = 10 lies in front of the creature at z = 20, so the ray hits the rock
        // first and the label for the creature goes away.
        var rock = Target(new Vector3(0, 1.5f, 10));
        Frame();
        Assert.True(Marker.activeSelf);
        // A marker 1 m from the rock's centre lies on its surface, since the rock's radius is 0.5
        // × 2.
        Assert.Equal(1f, Vector3.Distance(rock.transform.position, Marker.transform.position), 3);
        Assert.Equal(new Color(0.4f, 1f, 0.4f), Marker.GetComponent<Renderer>().material.color);
        Assert.True(Line.enabled);
        Assert.False(Label.activeSelf || Enumerable.Range(0, 4).Any(i => Outline(i).activeSelf));
        rock.SetActive(false);
        // The arc ends near z = 95.6 (see the arc test), so a creature at z = 200 is out of reach
        // and nothing is hit.
        creature.transform.position = new Vector3(0, 1, 200);
        Frame();
        Assert.True(Hidden);
    }

    [Fact]
    public void CreatureLabel_NamesItWithDistanceFromThePlayer_FrameAfterFrame()
    {
        Hold(ItemType.Bow);
        Target(new Vector3(0, 1.6f, 3), "Deer");
        Frame();
        Assert.True(Label.activeSelf);
        var text = Label.GetComponent<TextMesh>();
        // 2 m from the eye, 2.56 m from the player's transform at the origin.
        Assert.Equal("Deer (3m)", text.text);
        Vector3 position = Marker.transform.position + Vector3.up * 0.5f;
        Near(position, Label.transform.position);
        // The stub's LookRotation keeps its argument as it is, so this shows the label was turned
        // to face along its own position vector.
        Near(position, Label.transform.rotation.forward);
        Vector3[] offsets = { new(0.03f, 0, 0), new(-0.03f, 0, 0), new(0, 0.03f, 0), new(0, -0.03f, 0) };
        for (int i = 0; i < 4; i++)
        {
            Assert.True(Outline(i).activeSelf);
            Assert.Equal("Deer (3m)", Outline(i).GetComponent<TextMesh>().text);
            // Each copy is moved 0.03 m right, left, up or down in the label's own axes.
            Near(position + Label.transform.rotation * offsets[i], Outline(i).transform.position);
        }
        // The marker now stands at the impact; its own collider must not catch the next frame's ray.
        Frame();
        Assert.Equal("Deer (3m)", text.text);
        Assert.True(Label.activeSelf);
        // Aimed along x, the outline copies still shift within the label's plane, not toward the camera.
        Player.m_localPlayer.m_aimDir = new Vector3(1, 0, 0);
        Target(new Vector3(3, 1.6f, 0), "Deer");
        Frame();
        for (int i = 0; i < 4; i++)
            Assert.Equal(0f, Vector3.Dot(Outline(i).transform.position - Label.transform.position, Label.transform.rotation.forward), 3);
    }

    [Theory]
    [InlineData("player")]
    [InlineData("weapon")]
    [InlineData("speed")]
    [InlineData("kind")]
    public void Hide_WithoutAPlayerOrAProjectileWeapon(string missing)
    {
        var player = Hold(ItemType.Bow);
        Target(new Vector3(0, 1, 20), "Deer");
        Frame();
        Assert.True(Label.activeSelf);
        var shared = player.m_currentWeapon.m_shared;
        if (missing == "player") Player.m_localPlayer = null;
        if (missing == "weapon") player.m_currentWeapon = null;
        if (missing == "speed") shared.m_attack.m_projectileVel = 0;
        // A two-handed weapon without a projectile skill hides everything, although the colour
        // test shows the same kind is drawn with Crossbows or BloodMagic.
        if (missing == "kind") shared.m_itemType = ItemType.TwoHandedWeapon;
        Frame();
        Assert.True(Hidden);
    }

    [Theory]
    [InlineData(ItemType.Bow, SkillType.None, 0.4f, 1f, 0.4f)]
    [InlineData(ItemType.TwoHandedWeapon, SkillType.Crossbows, 0.4f, 0.6f, 1f)]
    [InlineData(ItemType.TwoHandedWeapon, SkillType.BloodMagic, 0.7f, 0.3f, 1f)]
    public void WeaponColour_TintsArcMarkerLabel_OutlineAtTwentyPercent(ItemType type, SkillType skill,
        float r, float g, float b)
    {
        Hold(type, skill);
        Target(new Vector3(0, 1, 20), "Deer");
        Frame();
        var colour = new Color(r, g, b);
        Assert.Equal(colour, Line.startColor);
        Assert.Equal(colour, Line.endColor);
        Assert.Equal(colour, Marker.GetComponent<Renderer>().material.color);
        Assert.Equal(colour, Label.GetComponent<TextMesh>().color);
        for (int i = 0; i < 4; i++)
            Assert.Equal(new Color(r * 0.2f, g * 0.2f, b * 0.2f, 0.9f).ToString(),
                Outline(i).GetComponent<TextMesh>().color.ToString());
    }
}
