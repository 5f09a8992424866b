// Buttons of a message box: OK; OK, Cancel; OK, No, Cancel; or the caller's texts.
public enum MessageBoxMode
{
	OK,
	OK_CANCEL,
	OK_NO_CANCEL,
	CUSTOM,
}

// Button of a message box as its "btnIndex" answer counts them (the OK button answers 1).
public enum MESSAGE_BOX_BUTTON
{
	First,
	Second,
	Third,
}
