// The host's part: loads the plug-in as the mod loader does, sets up a local player holding a bow
// and looking at a creature, runs one frame as Unity's loop does and prints what is shown.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

var pluginType = typeof(TrueTrajectory.TrueTrajectory).Assembly.GetTypes()
    .First(type => type.GetCustomAttribute<BepInPlugin>() != null);
Console.WriteLine($"Loading {pluginType.GetCustomAttribute<BepInPlugin>().Name}");
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent(pluginType);

var player = new GameObject("Player").AddComponent<Player>();
player.m_eye = new GameObject("Eye").transform;
player.m_eye.position = new Vector3(0, 1.6f, 0);
player.m_aimDir = new Vector3(0, 0, 1);
player.m_currentWeapon = new ItemDrop.ItemData();
player.m_currentWeapon.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Bow;
player.m_currentWeapon.m_shared.m_attack.m_projectileVel = 50f;
Player.m_localPlayer = player;

var creature = GameObject.CreatePrimitive(PrimitiveType.Sphere);
creature.transform.position = new Vector3(0, 1f, 20f);
creature.transform.localScale = new Vector3(2, 2, 2);
creature.AddComponent<Character>().m_name = "Deer";

loader.SendMessage("Update");

GameObject Find(string name) => GameObject.all.First(obj => obj.name == name);
var marker = Find("Sphere");
var label = Find("ImpactLabel");
Console.WriteLine($"Arc shown: {Find("TrajectoryLine").GetComponent<LineRenderer>().enabled}");
Console.WriteLine($"Marker shown: {marker.activeSelf} at {marker.transform.position}");
Console.WriteLine($"Label shown: {label.activeSelf}: \"{label.GetComponent<TextMesh>().text}\" in {label.GetComponent<TextMesh>().color}");
