using System.Collections;

namespace NetworkedCombatEngine
{
	//Resolves actions on the model into their events, and keeps the actions resolved so far
	public class ActionResolver
	{
		public ArrayList History = new ArrayList();
		
		public ArrayList Resolve(BaseAction action)
		{
			History.Add(action);
			return action.Perform();
		}
	}
}
