/*
 * Attributes that store Type references and a flag; StateRaisingEvent is a marker with no data.
 */
using System;

public class StateMachine : Attribute {
	public Type StateMachineContextType;
	public Type StateMachineEnumType;
	public StateMachine(Type stateMachineContextType, Type stateMachineEnumType) {
		StateMachineContextType = stateMachineContextType;
		StateMachineEnumType = stateMachineEnumType;
	}
}

public class State : Attribute {
	public Type StateEnum;
	public Type StateMachineContext;
	public bool SilentBitch;
	/// <summary>
	/// The enum type comes first and the context type second, the reverse of StateMachine;
	/// SilentBitch defaults to false.
	/// </summary>
	public State(Type stateEnum, Type stateMachineContext, bool silentBitch = false) {
		StateEnum = stateEnum;
		StateMachineContext = stateMachineContext;
		SilentBitch = silentBitch;
	}
}

public class StateRaisingEvent : Attribute { }
