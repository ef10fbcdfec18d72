/*
 * Draws a predicted flight path for the local player's bow, crossbow or magic staff every frame,
 * with a sphere at the first surface the path meets and, when that surface belongs to a Character,
 * a floating name-and-distance label. Awake builds the line, marker, label and four dark copies of
 * the label once, all hidden. Update rejects unsuitable weapons through DisableAll, tints
 * everything with GetWeaponColor, then steps a simulated projectile forty times, ray-casting each
 * step until one hits. The label copies sit at small offsets around the main label to form an
 * outline.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace TrueTrajectory
{
    [BepInPlugin("com.modder.truetrajectory", "True Trajectory", "1.4.0")]
    public class TrueTrajectory : BaseUnityPlugin
    {
        private LineRenderer line;
        private GameObject impactMarker;
        private GameObject labelObj;
        private TextMesh label;

        /// <summary>
        /// Parallel arrays of four, indexed alongside offsets; index i of each belongs to the same
        /// outline copy.
        /// </summary>
        private GameObject[] outlineObjs;
        private TextMesh[] outlineMeshes;

        /// <summary>
        /// Shifts of 0.03 units right, left, up and down in the label's own plane, applied after
        /// rotation in Update.
        /// </summary>
        private Vector3[] offsets = new Vector3[]
        {
            new Vector3(0.03f, 0, 0),
            new Vector3(-0.03f, 0, 0),
            new Vector3(0, 0.03f, 0),
            new Vector3(0, -0.03f, 0)
        };

        /// <summary>
        /// Forty steps of 0.05 s simulate two seconds of flight; the path only shows if it meets
        /// something within that time.
        /// </summary>
        private const int POINTS = 40;
        private const float STEP = 0.05f;

        private void Awake()
        {
            var harmony = new Harmony("com.modder.truetrajectory");
            harmony.PatchAll();

            // Line
            GameObject lineObj = new GameObject("TrajectoryLine");
            line = lineObj.AddComponent<LineRenderer>();
            line.startWidth = 0.02f;
            line.endWidth = 0.02f;
            // A shader that uses the line's vertex colours, so startColor and endColor set in
            // Update take effect.
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.positionCount = POINTS;
            line.enabled = false;

            // Marker
            impactMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            impactMarker.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
            var col = impactMarker.GetComponent<Collider>();
            // Without this the sphere would sit in the next frame's raycasts and the path would
            // stop on the marker itself.
            if (col) col.enabled = false;
            impactMarker.GetComponent<Renderer>().material.color = Color.red;
            impactMarker.SetActive(false);

            // Label
            labelObj = new GameObject("ImpactLabel");
            label = labelObj.AddComponent<TextMesh>();
            label.fontSize = 32;
            label.characterSize = 0.05f;
            label.anchor = TextAnchor.MiddleCenter;
            label.alignment = TextAlignment.Center;
            label.color = Color.white;
            labelObj.SetActive(false);

            // Outline labels
            outlineObjs = new GameObject[4];
            outlineMeshes = new TextMesh[4];

            for (int i = 0; i < 4; i++)
            {
                outlineObjs[i] = new GameObject("ImpactLabelOutline" + i);
                outlineMeshes[i] = outlineObjs[i].AddComponent<TextMesh>();
                outlineMeshes[i].fontSize = label.fontSize;
                outlineMeshes[i].characterSize = label.characterSize;
                outlineMeshes[i].anchor = TextAnchor.MiddleCenter;
                outlineMeshes[i].alignment = TextAlignment.Center;
                outlineMeshes[i].color = new Color(0f, 0f, 0f, 0.9f);
                outlineObjs[i].SetActive(false);
            }
        }

        /// <summary>
        /// Checks run in order, so a weapon is coloured by the first rule it matches.
        /// </summary>
        private Color GetWeaponColor(ItemDrop.ItemData weapon)
        {
            var type = weapon.m_shared.m_itemType;

            if (type == ItemDrop.ItemData.ItemType.Bow)
                return new Color(0.4f, 1f, 0.4f); // standard bow

            if (type == ItemDrop.ItemData.ItemType.TwoHandedWeapon &&
                weapon.m_shared.m_skillType == Skills.SkillType.Crossbows)
                return new Color(0.4f, 0.6f, 1f); // normal crossbow

            if (weapon.m_shared.m_skillType == Skills.SkillType.ElementalMagic ||
                weapon.m_shared.m_skillType == Skills.SkillType.BloodMagic)
                return new Color(0.7f, 0.3f, 1f); // magic staffs

            if (weapon.m_shared.m_attack.m_projectileVel > 60f)
                return new Color(1f, 0.3f, 0.3f);

            return Color.white;
        }

        private void Update()
        {
            Player player = Player.m_localPlayer;
            if (!player) { DisableAll(); return; }

            var weapon = player.GetCurrentWeapon();
            if (weapon == null) { DisableAll(); return; }

            var attack = weapon.m_shared.m_attack;
            // Weapons that launch nothing have no speed to simulate.
            if (attack.m_projectileVel <= 0f) { DisableAll(); return; }

            var type = weapon.m_shared.m_itemType;

            bool isBow = type == ItemDrop.ItemData.ItemType.Bow;
            bool isCrossbow = type == ItemDrop.ItemData.ItemType.TwoHandedWeapon &&
                              weapon.m_shared.m_skillType == Skills.SkillType.Crossbows;
            bool isStaff = weapon.m_shared.m_skillType == Skills.SkillType.ElementalMagic ||
                           weapon.m_shared.m_skillType == Skills.SkillType.BloodMagic;

            // A positive projectile speed alone is not enough; only these three kinds get a path.
            bool validWeapon = isBow || isCrossbow || isStaff;
            if (!validWeapon) { DisableAll(); return; }

            line.enabled = true;
            Color weaponColor = GetWeaponColor(weapon);
            line.startColor = weaponColor;
            line.endColor = weaponColor;
            impactMarker.GetComponent<Renderer>().material.color = weaponColor;
            label.color = weaponColor;
            for (int i = 0; i < 4; i++)
            {
                // Outline is a dark shade of the weapon colour, e.g. bow (0.4, 1, 0.4) becomes
                // (0.08, 0.2, 0.08) at 0.9 alpha.
                outlineMeshes[i].color = new Color(
                    weaponColor.r * 0.2f,
                    weaponColor.g * 0.2f,
                    weaponColor.b * 0.2f,
                    0.9f
                );
            }

            Vector3 startPos = player.m_eye.position;
            Vector3 dir = player.GetAimDir(startPos).normalized;
            float speed = attack.m_projectileVel;
            // Fixed gravity and drag for the simulation; they are not read from the projectile.
            float gravity = 9.81f;
            float drag = 0.02f;

            Vector3 pos = startPos;
            Vector3 vel = dir * speed;
            bool hitSomething = false;
            RaycastHit hit = new RaycastHit();

            // All forty points are written every frame, so the line keeps going past the impact;
            // only the raycasts stop after the first hit.
            for (int i = 0; i < POINTS; i++)
            {
                line.SetPosition(i, pos);

                if (!hitSomething)
                {
                    Vector3 direction = vel.normalized;
                    // The ray covers the distance travelled in one step at the current speed, e.g.
                    // 60 m/s gives 3 m per step.
                    float maxDist = vel.magnitude * STEP;

                    if (Physics.Raycast(pos, direction, out hit, maxDist))
                    {
                        hitSomething = true;
                    }
                }

                // Velocity is updated before position, so each step moves with the new velocity:
                // at STEP 0.05, gravity adds 0.49 m/s downward, then drag scales speed by 0.999.
                vel += Vector3.down * gravity * STEP;
                vel *= (1f - drag * STEP);
                pos += vel * STEP;
            }

            if (hitSomething)
            {
                Vector3 impactPoint = hit.point;
                impactMarker.SetActive(true);
                impactMarker.transform.position = impactPoint;

                // Searches upward from the collider, so hits on child colliders of a character
                // still find it.
                var hitChar = hit.collider.GetComponentInParent<Character>();
                if (hitChar != null)
                {
                    // Measured from the player's transform rather than the eye the path starts
                    // from, and rounded to whole metres.
                    float dist = Vector3.Distance(player.transform.position, impactPoint);
                    string displayText = $"{hitChar.m_name} ({Mathf.Round(dist)}m)";

                    labelObj.SetActive(true);
                    label.text = displayText;

                    labelObj.transform.position = impactPoint + Vector3.up * 0.5f;
                    // Points the label's forward axis away from the player, so the text reads the
                    // right way round from the player's side.
                    labelObj.transform.rotation = Quaternion.LookRotation(
                        labelObj.transform.position - player.transform.position
                    );

                    for (int i = 0; i < 4; i++)
                    {
                        outlineObjs[i].SetActive(true);
                        outlineMeshes[i].text = displayText;
                        // Rotating each offset by the label's rotation keeps the outline copies
                        // beside the text wherever it faces.
                        outlineObjs[i].transform.position = labelObj.transform.position + labelObj.transform.rotation * offsets[i];
                        outlineObjs[i].transform.rotation = labelObj.transform.rotation;
                    }
                }
                else
                {
                    // Scenery hit: the marker stays visible but the name label is hidden.
                    HideLabels();
                }
            }
            else
            {
                // No hit within two seconds hides the line as well as the marker.
                DisableAll();
            }
        }

        private void DisableAll()
        {
            // Null checks let these helpers run even if the objects were never created.
            if (line != null) line.enabled = false;
            if (impactMarker != null) impactMarker.SetActive(false);
            HideLabels();
        }

        private void HideLabels()
        {
            if (labelObj != null) labelObj.SetActive(false);
            if (outlineObjs != null)
            {
                for (int i = 0; i < outlineObjs.Length; i++)
                    if (outlineObjs[i] != null) outlineObjs[i].SetActive(false);
            }
        }
    }
}
