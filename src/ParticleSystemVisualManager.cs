/*
 * Delays a particle system's start by a random wait after Awake, turns prewarm off, and then plays
 * the system if _startOnAwake is set. The ParticleSystem reference is fetched only after the wait
 * ends.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemVisualManager : MonoBehaviour
    {
        //=====================================SerializeField==================================
        
        /// <summary>
        /// 開始時に発動するか
        /// </summary>
        [SerializeField]
        private bool _startOnAwake = true;

        /// <summary> パーティクルシステム</summary>
        private ParticleSystem _ps;
        //===================================プライベートめんばー===================================
        private void Awake()
        {
            StartCoroutine(AwakeCoroutine());
        }

        private System.Collections.IEnumerator AwakeCoroutine()
        {
            // Float Random.Range includes both ends, so each instance waits its own delay of 0.1
            // to 5 seconds.
            yield return new WaitForSeconds(Random.Range(0.1f, 5f)); // エフェクト誤作動サンキューUnity

            _ps = this.GetComponent<ParticleSystem>();

            var main = _ps.main;

            // main is a module handle, so this assignment writes through to the system.
            main.prewarm = false;

            if (_startOnAwake)
            {
                _ps.Play();
            }
        }
    }
}
