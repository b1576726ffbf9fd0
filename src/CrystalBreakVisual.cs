/*
 * Hides a crystal's child objects one at a time as it takes damage, so it visibly crumbles. Awake
 * gathers and shuffles the parts, Update compares the WearNTear health each frame and hides one
 * part per drop, and ForceBreak or ForceBreakImmediate hide whatever remains, either spread over a
 * duration or all at once. Every removal path shares currentIndex, so a forced break continues
 * from wherever damage left off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvdeRa
{
    public class CrystalBreakVisual : MonoBehaviour
    {
        private readonly List<GameObject> parts = new List<GameObject>();
        private int currentIndex = 0;

        private float lastHealth;
        private bool forceBreaking;
        private WearNTear wear;

        private void Awake()
        {
            // Collects every descendant, inactive ones included, not just direct children; the
            // root itself is skipped so the whole object is never hidden.
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child == transform)
                    continue;

                parts.Add(child.gameObject);
            }

            // Fisher-Yates shuffle, so chunks fall off in a different random order for each
            // instance.
            for (int i = 0; i < parts.Count; i++)
            {
                int randomIndex = Random.Range(i, parts.Count);
                var temp = parts[i];
                parts[i] = parts[randomIndex];
                parts[randomIndex] = temp;
            }

            wear = GetComponent<WearNTear>();
            if (wear != null)
                lastHealth = wear.m_health;
        }

        private void Update()
        {
            if (forceBreaking)
                return;

            // WearNTear may be absent at Awake; keep looking each frame and skip the health check
            // until it exists, taking its health as the starting point once found.
            if (wear == null)
            {
                wear = GetComponent<WearNTear>();
                if (wear != null)
                    lastHealth = wear.m_health;
                return;
            }

            // Any drop hides exactly one part, whatever the size of the hit; falling from 200 to
            // 50 in one blow still removes a single chunk.
            if (wear.m_health < lastHealth)
            {
                RemoveOneChunk();
                lastHealth = wear.m_health;
            }
        }

        public void ForceBreak(float totalDuration = 0.28f)
        {
            if (forceBreaking)
                return;

            // Set before starting the routine, which also makes Update stop tracking health from
            // now on.
            forceBreaking = true;
            StartCoroutine(ForceBreakRoutine(totalDuration));
        }

        public void ForceBreakImmediate()
        {
            if (forceBreaking)
                return;

            forceBreaking = true;

            while (currentIndex < parts.Count)
            {
                RemoveOneChunk();
            }
        }

        private IEnumerator ForceBreakRoutine(float totalDuration)
        {
            if (parts.Count == 0)
                yield break;

            // Spreads the duration evenly over all parts, e.g. 0.28 s over 7 parts gives 0.04 s
            // per chunk; parts already hidden by damage still count in the divisor, so the
            // remainder finishes early. A zero or negative duration hides one part per frame.
            float stepDelay = totalDuration <= 0f ? 0f : totalDuration / Mathf.Max(1, parts.Count);

            while (currentIndex < parts.Count)
            {
                RemoveOneChunk();

                if (stepDelay <= 0f)
                    yield return null;
                else
                    yield return new WaitForSeconds(stepDelay);
            }
        }

        private void RemoveOneChunk()
        {
            if (currentIndex >= parts.Count)
                return;

            if (parts[currentIndex] != null)
                parts[currentIndex].SetActive(false);

            currentIndex++;
        }
    }
}
