/*
 * Marks beams with an aiming flag and runs a trigger pickup that unlocks the thundermech. Each
 * frame the pickup destroys itself if Thundercopter.hasthundermech is already true. When the
 * player touches it, it sets that flag, shows a green HUD notice and destroys itself.
 */
using System;
using TMPro;
using Logger = UnityEngine.Debug;

namespace WelleLor
{
    internal class TMechBeamID : UnityEngine.MonoBehaviour
    {
        public Boolean IsAimingBeam = true;
    }

    internal class tmech_triggerscr : UnityEngine.MonoBehaviour
    {

        /// <summary>
        /// Type 1 logs info, 2 a warning and 3 an error; any other type logs nothing.
        /// </summary>
        public static void Log(string msg, int type)
        {
            if (type == 1)
            {
                Logger.Log(msg);
            }
            else if (type == 2)
            {
                Logger.LogWarning(msg);
            }
            else if (type == 3)
            {
                Logger.LogError(msg);
            }
            else if (type > 3)
            {
                type = 3;
            }     
        }
        public static void SendHudMessage (string msg, int delay, bool silent)
        {
            HudMessageReceiver.Instance.SendHudMessage(msg, "", "", delay, silent);
        }
        public void Update()
        {
            if (Thundercopter.hasthundermech.Value == true)
            {
                Log("Player already has thundermech!", 1);
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
        }
        public void OnTriggerEnter(UnityEngine.Collider other)
        {
            // Only the player's own object counts, so other colliders leave the pickup in place.
            if (other.gameObject == NewMovement.instance.gameObject)
            {
                Thundercopter.hasthundermech.SetValue(true);
                SendHudMessage("<color=green>You have now unlocked Thundermech.</color>", 0, false);
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }
}
