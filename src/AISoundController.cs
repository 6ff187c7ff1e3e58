using UnityEngine;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// A base class to handle sounds, this watches the state of the character
	/// </summary>
	public class AISoundController : MonoBehaviour
	{
		// Store references to the different components we'll need to access
		protected AIBrain _brain;
		protected Collider2D _characterCollider;

		private void Awake()
        {
			Initialization();
		}

		protected virtual void Initialization()
        {
			_brain = GetComponent<AIBrain>();
			_characterCollider = GetComponent<Collider2D>();
		}

		/// <summary>
		/// Called every frame, updates the sounds
		/// </summary>
		public virtual void ProcessSound()
        {
			
		}

		/// <summary>
		/// The brain calls this when the AI goes inactive and on every reset. The base version does
		/// nothing.
		/// </summary>
		public virtual void Reset()
        {
        }
	}
}
