/*
 * Keeps one networked NPC's type and its NPCBody in step with server updates. It asks the manager
 * to remove the NPC once the value returned by the body's visual update exceeds the saved
 * NPCUpdateTimeout.
 */
using UnityEngine;
using Welremex;

namespace NPC
{
	// This class handles servers's info.
	class NPCBase
	{
		NPCBody body;
		NPCType type;
		NPCIdentifier identifier;

		public NPCBase(NPCType type, NPCIdentifier id, Vector3 pos){
			this.type = type;
			body = new NPCBody (type);
			body.AddUpdate(new Vector3Double(pos), Vector3.zero);
			body.AddUpdate(new Vector3Double(pos), Vector3.zero);
			body.AddUpdate(new Vector3Double(pos), Vector3.zero);
			identifier = id;
		}

		public NPCBody  GetBody(){ return body; }

		public void OnDiscard(){ body.OnDiscard (); }

		public void OnRagdoll(){ body.OnRagdoll (); }

		public void Update(NPCType type, Vector3 pos, Vector3 direction){
			// SetType runs only when the type actually changes; repeated updates with the same
			// type just add a sample to the body.
			if (this.type != type) {
				this.type = type;
				body.SetType (type);
			}
			body.AddUpdate(new Vector3Double(pos), direction);
		}

		public void Update(NPCType type, Vector3 pos, Quaternion rotation){
			if (this.type != type) {
				this.type = type;
				body.SetType (type);
			}
			body.AddUpdate(new Vector3Double(pos), rotation);
		}

		public void UpdateVisualPosition(double timeNow){
			if (body.UpdateVisualPosition(timeNow) > SavedVariables.Get.NPCUpdateTimeout) {
				// Removal is handed to the manager for the next frame rather than done during this
				// visual update.
				NPCManagerInternal.RemoveNextFrame (identifier);
			}
		}
	}
}
