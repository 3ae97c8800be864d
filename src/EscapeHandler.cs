/// <summary>
/// Handles the Escape key; returns true when it consumed the press.
/// </summary>
public delegate bool EscapeHandler();
