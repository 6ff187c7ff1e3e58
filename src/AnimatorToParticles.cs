using System.Collections.Generic;
using UnityEngine;


namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Lets animation events play or stop particle systems by list index or by GameObject name.
	/// </summary>
	public class AnimatorToParticles : MonoBehaviour
	{

		public List<ParticleSystem> Particles = new List<ParticleSystem>();

		/// <summary> To play a particle by giving its number in the List </summary>
		public void PlayParticles(int ParticlesNumber)
		{
			// Indices outside the list are ignored without an error.
			if (ParticlesNumber >= 0 && ParticlesNumber < Particles.Count)
			{
				Particles[ParticlesNumber].Play();
			}
		}

		/// <summary> To play a particle by giving its name </summary>
		public void PlayParticles(string ParticlesName)
		{
			// Every system with that exact, case-sensitive name plays; an unknown name does
			// nothing.
			foreach (ParticleSystem p in Particles)
			{
				if (p.name.Equals(ParticlesName))
				{
					p.Play();
				}
			}
		}

		/// <summary> To stop a particle by giving its number in the List </summary>
		public void StopParticles(int ParticlesNumber)
		{
			if (ParticlesNumber >= 0 && ParticlesNumber < Particles.Count)
			{
				Particles[ParticlesNumber].Stop();
			}
		}

		/// <summary> To stop a particle by giving its name </summary>
		public void StopParticles(string ParticlesName)
		{
			foreach (ParticleSystem p in Particles)
			{
				if (p.name.Equals(ParticlesName))
				{
					p.Stop();
				}
			}
		}

		/// <summary> To play all particles </summary>
		public void PlayAllParticles()
		{
			// A null entry in the list throws here and stops the loop for the entries after it.
			foreach(ParticleSystem p in Particles)
			{
				p.Play();
			}
		}

		/// <summary> To stop all particles </summary>
		public void StopAllParticles()
		{
			foreach (ParticleSystem p in Particles)
			{
				p.Stop();
			}
		}

	}

}
