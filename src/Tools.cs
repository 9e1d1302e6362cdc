using UnityEngine;

namespace XUtils
{
    public static class Tools
    {
        /// <summary>
        /// Instantiates prefab under parent at localPos (parent's space) with no local rotation.
        /// With no parent, localPos is the world position.
        /// </summary>
        public static GameObject Instantiate(GameObject prefab, Transform parent, Vector3 localPos)
        {
            GameObject obj = Object.Instantiate(prefab);
            Transform trans = obj.transform;
            if (parent != null)
            {
                trans.SetParent(parent, false);
                trans.localPosition = localPos;
                trans.localRotation = Quaternion.identity;
            }
            else
            {
                trans.position = localPos;
            }
            return obj;
        }

        /// <summary>
        /// Milliseconds as "HH:MM:SS"; negative values show "00:00:00".
        /// </summary>
        public static string convertToHourTime(int milliseconds)
        {
            if (milliseconds < 0)
            {
                milliseconds = 0;
            }
            int seconds = milliseconds / 1000;
            int hour = seconds / 3600;
            int minute = seconds % 3600 / 60;
            int second = seconds % 60;
            return hour.ToString("00") + ":" + minute.ToString("00") + ":" + second.ToString("00");
        }

        /// <summary>
        /// True when a and b have the same sign (0 counts as positive).
        /// </summary>
        public static bool FloatFlagEqual(float a, float b)
        {
            return (a >= 0) == (b >= 0);
        }
    }
}
