using System;
using Logger;

/// <summary>
/// A box with a text and yes and no buttons; the engine draws it, here its texts are written to the log.
/// </summary>
public class YesNoMessageBox
{
	private Action onYes;
	private Action<bool> onClose;

	public static YesNoMessageBox Show(string textKey, string yesKey, string noKey, Action onYes, Action<bool> onClose, bool modal, bool closeOnAnswer)
	{
		Log.i("[{0}] [{1}] [{2}]", LC.T(textKey), LC.T(yesKey), LC.T(noKey));
		return new YesNoMessageBox { onYes = onYes, onClose = onClose };
	}

	/// <summary>
	/// The buttons' handler: closes the box and calls onClose with the answer.
	/// </summary>
	public void OnButton(bool yes)
	{
		Log.i("Message box closed: {0}.", yes);
		if (yes && onYes != null)
			onYes();
		if (onClose != null)
			onClose(yes);
	}
}
