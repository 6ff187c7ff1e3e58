using UnityEngine;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// A base class to handle animations, this watches the state of the character
	/// </summary>
	public class AIAnimationController : MonoBehaviour
	{
		// Store references to the different components we'll need to access
		protected AIBrain _brain;

		private void Awake()
        {
			Initialization();
        }

		/// <summary>
		/// Virtual so subclasses can fetch more components; the brain calls ProcessAnimation on
		/// every frame it runs.
		/// </summary>
		protected virtual void Initialization()
        {
			_brain = GetComponent<AIBrain>();
		}

		/// <summary>
		/// Called every frame, updates the animator's parameters
		/// </summary>
		public virtual void ProcessAnimation()
        {
			
		}
	}
}
