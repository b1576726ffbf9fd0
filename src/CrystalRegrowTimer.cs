using UnityEngine;

namespace EvdeRa
{
    /// <summary>
    /// Regrow marker behaviour. After a fixed time the owner replaces the marker by its medium
    /// crystal; the cultivator removes it silently, with no drops and no effects.
    /// </summary>
    public class CrystalRegrowTimer : MonoBehaviour
    {
        private const float RegrowSeconds = 1800f;
        private const string RegrowSuffix = "_Regrow";
        private float awakeTime;
        private bool removeInProgress;
        private ZNetView znv;

        /// <summary>
        /// Runs once; a second call while the removal is under way does nothing.
        /// </summary>
        public void RequestSilentRemove()
        {
            if (this.removeInProgress || !this.TryClaimOwnership())
            {
                return;
            }

            this.removeInProgress = true;
            this.DestroySelf();
        }

        private void Awake()
        {
            this.znv = this.GetComponent<ZNetView>();
            this.awakeTime = Time.time;
        }

        /// <summary>
        /// Only the owner regrows, so one peer spawns the crystal. With no prepared crystal for
        /// this marker it stays.
        /// </summary>
        private void Update()
        {
            if (this.removeInProgress || Time.time - this.awakeTime < RegrowSeconds)
            {
                return;
            }

            if (this.znv != null && this.znv.IsValid() && !this.znv.IsOwner())
            {
                return;
            }

            // "Fire_Crystal_Regrow(Clone)" grows into "Fire_Crystal", the medium crystal.
            string crystalName = this.gameObject.name.Replace("(Clone)", string.Empty).Trim();
            if (crystalName.EndsWith(RegrowSuffix, System.StringComparison.Ordinal))
            {
                crystalName = crystalName.Substring(0, crystalName.Length - RegrowSuffix.Length);
            }

            GameObject crystalPrefab = CrystalManager.GetPreparedCrystalPrefab(crystalName);
            if (crystalPrefab == null)
            {
                return;
            }

            UnityEngine.Object.Instantiate(crystalPrefab, this.transform.position, this.transform.rotation);
            this.RequestSilentRemove();
        }

        /// <summary>
        /// Succeeds with no valid net view or on the server, as for crystals; a client succeeds
        /// only if it owns the marker after claiming.
        /// </summary>
        private bool TryClaimOwnership()
        {
            this.znv = this.znv != null ? this.znv : this.GetComponent<ZNetView>();
            if (this.znv == null || !this.znv.IsValid() || (ZNet.instance != null && ZNet.instance.IsServer()))
            {
                return true;
            }

            if (!this.znv.IsOwner())
            {
                this.znv.ClaimOwnership();
            }

            return this.znv.IsOwner();
        }

        private void DestroySelf()
        {
            if (ZNetScene.instance != null)
            {
                ZNetScene.instance.Destroy(this.gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
    }
}
