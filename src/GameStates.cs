/// <summary>
/// Named states and the transitions between them; enums only, no logic.
/// </summary>
public enum GameStates { ReadyForInput, WaitingForResults, ProcessingResults, ProcessingEnemyResults }

public enum GameTransitions { ActionSent, EnemyTurnStarted, EnemyTurnDone, ProcessResults, ActionRefused, ProcessingDone }
