using System;
using System.Collections.Generic;

//States and the transitions between them, given as enums and kept as ints
public class FiniteStateMachine
{
	private int current;
	private List<int> states = new List<int>();
	private Dictionary<string, int> transitions = new Dictionary<string, int>();
	
	public event Action<int, int> onStateChange;
	
	public void AddState(Enum state)
	{
		states.Add(Convert.ToInt32(state));
	}
	
	public void AddStateTransition(Enum from, Enum to, Enum transition)
	{
		transitions[Convert.ToInt32(from) + "." + Convert.ToInt32(transition)] = Convert.ToInt32(to);
	}
	
	public void SetCurrentState(Enum state)
	{
		Change(Convert.ToInt32(state));
	}
	
	public int GetCurrentState()
	{
		return current;
	}
	
	//does nothing where the transition is not defined from the current state
	public void ApplyTransition(Enum transition)
	{
		int to;
		if (transitions.TryGetValue(current + "." + Convert.ToInt32(transition), out to))
		{
			Change(to);
		}
	}
	
	private void Change(int to)
	{
		int from = current;
		current = to;
		if (from != to && onStateChange != null)
		{
			onStateChange(from, to);
		}
	}
}
