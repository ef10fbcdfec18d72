// Stand-in of the game's classes that the plug-in reads. The host's part sets the local player,
// the weapon held (m_currentWeapon) and the direction looked in (m_aimDir).
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public Transform m_eye;
    public ItemDrop.ItemData m_currentWeapon;
    public Vector3 m_aimDir;

    public ItemDrop.ItemData GetCurrentWeapon() => m_currentWeapon;

    public Vector3 GetAimDir(Vector3 fromPoint) => m_aimDir;
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public enum ItemType { Bow, TwoHandedWeapon }

        public class SharedData
        {
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public Attack m_attack = new Attack();
        }
    }
}

public class Skills
{
    public enum SkillType { None, Crossbows, ElementalMagic, BloodMagic }
}

public class Attack
{
    public float m_projectileVel;
}
