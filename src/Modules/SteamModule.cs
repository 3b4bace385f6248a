/*
 * Scene module whose only command, unlock_achievement, is accepted by returning true without
 * changing the scene state; any other name returns false.
 */
using QuavoTo.V1;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;

namespace QuavoTo{
	public class SteamModule : ModuleBase<SteamModule>{

		#region Command implementations

		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine){
			switch (name) {
			case "unlock_achievement": {
					var ach_id = args.Count;

				}
				return true;
			}
			return false;
		}

		#endregion Command implementations

	}
}
