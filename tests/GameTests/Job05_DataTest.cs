/*
 * Drives MainScene's data and redeem dialogs end to end. Money is saved to an encrypted local file
 * and loaded back, a record that decrypts but holds no game data is refused while the current game
 * is kept, and a fractional item attribute survives a save. Server backups need a registered
 * account, and redeem codes are checked by the local server. Each test first sets the scene field,
 * which the alert and record helpers need.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class Job05_DataTest : GameTest
{
	MainScene scene;

	// the alert the game shows next, dismissed with its button
	string nextAlert()
	{
		// Waits up to 10 s for the alert and reads its text after 1 s, then dismisses it and waits
		// 1 s more.
		runUntil(() => scene.alertDlg.isVisible(), 10f);
		run(1f);
		string msg = scene.alertDlg.lblMessage.text;
		Engine.Click(scene.alertDlg.btnOkay.gameObject);
		run(1f);
		return msg;
	}

	// the record dialog (local files or the server's backups): pick the newest, confirm, the game's alert
	string loadNewestRecord()
	{
		// Waits until the record dialog lists a first entry, named Record 0, which the helper
		// takes as the newest. It then selects that record, and the confirmation must appear
		// within 2 s before it is okayed.
		runUntil(() => scene.recordDlg.isVisible() && Engine.FindActive("Record 0/Button") != null, 10f);
		run(1f);
		click("Record 0/Button");
		scene.recordDlg.doSelectRecord();
		runUntil(() => scene.confirmDlg.isVisible(), 2f);
		run(1f);
		Engine.Click(scene.confirmDlg.btnOkay.gameObject);
		return nextAlert();
	}

	/// <summary>
	/// Passes the difference to increaseMoney. For example, with 500 gold, setMoney(4321) adds
	/// 3821, and setMoney(5) after that passes -4316.
	/// </summary>
	void setMoney(int money) { GameData.instance.increaseMoney(money - GameData.instance.getMoney()); }

	[Fact]
	public void saveNowAndLoadBackThroughTheEncryptedFile()
	{
		// the shop saves itself every 3 minutes; then back to the menu
		GameScene shop = startShop();
		// The save folder only exists after the shop's first autosave, so the test allows up to
		// 200 s.
		runUntil(() => Directory.Exists(GameData.getDirPath()), 200f);
		shop.doBack();
		runUntil(() => MainScene.instance != null && Engine.FindActive("btnPlay") != null, 10f);
		scene = MainScene.instance;
		setMoney(4321);
		scene.doShowDataDialog();
		run(1f);
		scene.dataDlg.doSaveNow();
		Assert.Equal("S_ALERT_SAVE_DATA_SUCCESS", nextAlert());
		// The saved file must not contain the money as plain text.
		Assert.DoesNotContain("4321", File.ReadAllText(GameData.getLatestFile().FullName));

		// The money is changed before loading, so that the 4321 read next can only come from the
		// file.
		setMoney(5);
		scene.dataDlg.doLoadFromLocal();
		Assert.Equal("S_ALERT_LOAD_DATA_SUCCESS", loadNewestRecord());
		Assert.Equal(4321, GameData.instance.getMoney());
	}

	[Fact]
	public void aSaveThatIsNotGameDataFailsToLoadAndKeepsTheGame()
	{
		// the newest record decrypts (written as GameData.save writes it) but holds no game data
		scene = startGame();
		MyUtils.writeFile(GameData.getFilePath(), Common.Cryptography.AES.Encrypt("{\"money\":1}", "<SAVE_DATA_ENCRYPTION_KEY>"));
		GameData game = GameData.instance;
		setMoney(4321);
		scene.doShowDataDialog();
		run(1f);
		scene.dataDlg.doLoadFromLocal();
		Assert.StartsWith("S_ALERT_LOAD_DATA_FAILED", loadNewestRecord());
		// A refused load must leave the very same GameData object in place, with its money
		// untouched.
		Assert.Same(game, GameData.instance);
		Assert.Equal(4321, GameData.instance.getMoney());
	}

	[Fact]
	public void anItemAttributesFractionalFactorSurvivesSaveAndLoad()
	{
		// a sword waiting in front of the shop, enchanted with a factor of 1.75
		scene = startGame();
		Weapon sword = Weapon.getInstance(Weapon.Type.Sword, 1, Item.Quality.Normal, false);
		sword.attrList.Add(ItemAttr.getInstance(ItemAttr.Type.ExtraStr, 1.75f));
		GameData.instance.addLostItem(sword);
		// GameData.save is called directly, so the local record exists without going through the
		// data dialog.
		Assert.True(GameData.save());

		scene.doShowDataDialog();
		run(1f);
		scene.dataDlg.doLoadFromLocal();
		Assert.Equal("S_ALERT_LOAD_DATA_SUCCESS", loadNewestRecord());
		// Exactly one lost item must come back, and it must carry exactly one attribute.
		ItemAttr attr = Assert.Single(Assert.Single(GameData.instance.getLostItems()).attrList);
		Assert.Equal(ItemAttr.Type.ExtraStr, attr.type);
		// The float is compared exactly, so the saved form must keep the fraction: 1.75 may not
		// become 1 or 2.
		Assert.Equal(1.75f, attr.factor);
	}

	[Fact]
	public void backUpToTheServerAndRestoreNeedAnAccount()
	{
		scene = startGame();
		scene.doShowDataDialog();
		run(1f);
		scene.dataDlg.doSaveToServer();
		// Before any account is logged in, a server backup is refused.
		Assert.Equal("S_ALERT_CANNOT_ACCESS_UID", nextAlert());

		scene.showRegisterDialog();
		run(1.5f);
		scene.registerDlg.idInputer.text = "backup5";
		scene.registerDlg.pwdInputer.text = scene.registerDlg.pwd2Inputer.text = "pw5555";
		scene.registerDlg.doRegister();
		Assert.Equal("S_ALERT_REGISTER_SUCCESS", nextAlert());

		setMoney(777);
		// The server holds 777 gold, and money is then set to 1, so that a successful restore
		// shows up as 777.
		scene.dataDlg.doSaveToServer();
		Assert.Equal("S_ALERT_SAVE_DATA_SUCCESS", nextAlert());
		setMoney(1);
		scene.dataDlg.doLoadFromServer();
		Assert.Equal("S_ALERT_LOAD_DATA_SUCCESS", loadNewestRecord());
		Assert.Equal(777, GameData.instance.getMoney());
	}

	[Fact]
	public void aCodeTheServerIssuedGivesItsGemsOnceAndAnUnknownOneIsRefused()
	{
		scene = startGame();
		int gems = GameData.instance.getGem();
		// The server was started with only GEMS50 issued, so FREEGEMS is refused, gives no gems
		// and is not recorded as used.
		Assert.Equal("S_ALERT_REDEEM_CODE_FAILED", redeem("FREEGEMS"));
		Assert.Equal(gems, GameData.instance.getGem());
		Assert.False(GameData.instance.isRedeemCodeUsed("freegems"));

		// The lower-case gems50 is accepted for the issued GEMS50 and gives its 50 gems. Using it
		// again is then refused as used, and no more gems are added.
		Assert.StartsWith("S_ALERT_REDEEM_CODE_SUCCESSFULLY", redeem("gems50"));
		Assert.Equal(gems + 50, GameData.instance.getGem());
		Assert.Equal("S_ALERT_REDEEM_CODE_USED", redeem("GEMS50"));
		Assert.Equal(gems + 50, GameData.instance.getGem());
	}

	// the code typed into the redeem dialog, okayed: the game's alert
	string redeem(string code)
	{
		// Opens the redeem dialog, waits 1.5 s, types the code and okays it. The alert's text is
		// returned after it is dismissed.
		scene.doShowRedeemCodeDlg();
		run(1.5f);
		scene.redeemCodeDlg.setInputtedText(code);
		scene.redeemCodeDlg.doOkay();
		return nextAlert();
	}
}
