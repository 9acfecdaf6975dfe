/*
 * Walks an account through MainScene's dialogs against the local server: registering, logging out,
 * a refused login, the account mail for an unknown and a known address, and a good login. The
 * scene field is set at the start of the test and read by both helpers.
 */
using Xunit;

public class Job03_AccountTest : GameTest
{
	MainScene scene;

	// the alert the game shows next, dismissed
	string nextAlert()
	{
		// Waits up to 10 s for the alert, and 1 s more before reading its text. After the okay
		// click it waits 1 s again so that the next step begins from a closed alert.
		runUntil(() => scene.alertDlg.isVisible(), 10f);
		run(1f);
		string msg = scene.alertDlg.lblMessage.text;
		UnityEngine.Engine.Click(scene.alertDlg.btnOkay.gameObject);
		run(1f);
		return msg;
	}

	/// <summary>
	/// Opens the login dialog and waits 1.5 s before filling it in.
	/// </summary>
	void login(string id, string pwd)
	{
		scene.doLogin();
		run(1.5f);
		scene.loginDlg.idInputer.text = id;
		scene.loginDlg.pwdInputer.text = pwd;
		scene.loginDlg.doLogin();
	}

	[Fact]
	public void registerLogOutAndLogInAgain()
	{
		scene = startGame();
		scene.doLogin();
		run(1.5f);
		scene.loginDlg.doRegister();
		run(1.5f);
		RegisterDialog reg = scene.registerDlg;
		reg.idInputer.text = "Goblin7";
		reg.pwdInputer.text = reg.pwd2Inputer.text = "secret1";
		reg.emailInputer.text = "goblin7@example.com";
		reg.doRegister();
		Assert.Equal("S_ALERT_REGISTER_SUCCESS", nextAlert());
		// The id was typed as Goblin7, and it is stored as goblin7, so the later logins use the
		// lower-case form.
		Assert.Equal("goblin7", UserPref.getUserId());

		scene.doLogout();
		// Logging out clears the stored user id only after some frames, so the test waits up to 10
		// s for it.
		runUntil(() => UserPref.getUserId() == null, 10f);

		login("goblin7", "wrongpw");
		Assert.Equal("S_ALERT_LOGIN_FAILED", nextAlert());
		Assert.True(string.IsNullOrEmpty(UserPref.getUserId()));

		// forgotten: the login dialog's "cannot log in" asks the server to mail the account
		scene.doLogin();
		run(1.5f);
		scene.loginDlg.doCannotLogin();
		run(1.5f);
		scene.cannotLoginDlg.doForget();
		run(1.5f);
		scene.inputEmailDlg.setInputtedText("nobody@example.com");
		scene.inputEmailDlg.doOkay();
		// An address that no account holds makes the mail fail. The dialog is opened again by
		// showInputEmailDialog before the second address.
		Assert.Equal("S_ALERT_SEND_ACC_EMAIL_FAILED", nextAlert());
		scene.showInputEmailDialog();
		run(1.5f);
		scene.inputEmailDlg.setInputtedText("goblin7@example.com");
		scene.inputEmailDlg.doOkay();
		Assert.Equal("S_ALERT_SEND_ACC_EMAIL_OKAY", nextAlert());

		login("goblin7", "secret1");
		// Only containment is checked, so extra text around the success key still passes.
		Assert.Contains("S_ALERT_LOGIN_SUCCESS", nextAlert());
		Assert.Equal("goblin7", UserPref.getUserId());
		Assert.Equal("goblin7@example.com", UserPref.getEmail());
	}
}
