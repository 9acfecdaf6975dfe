/*
 * Tests the drawing dialogs and drawing uploads. Pixels drawn on the board and the T-shirt are
 * saved as PNGs, with untouched pixels transparent, and a colour saved on the board's panel is
 * picked again on the T-shirt. Clearing the board deletes its file. A monster drawing sets the
 * monster's face style and custom sprite. An upload is refused without an account and done with
 * one, another player downloads the drawing, and the author's new-download count becomes 1. drawAt
 * calls the dialogs' private drawing method through reflection, and png reads a saved file back.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

public class Job18_DrawTest : GameTest
{
	// what the dialog's pointer handler (handleWithMouseCurrentPos) does at a pixel
	static void drawAt(DrawBoardDialog dlg, int x, int y)
	{
		// drawAt is not public, so it is looked up with NonPublic | Instance and called with the
		// pixel's coordinates.
		typeof(DrawBoardDialog).GetMethod("drawAt", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { x, y });
	}

	static Texture2D png(string path)
	{
		// The 2×2 size is only a starting size; LoadImage resizes the texture to the file's image.
		Texture2D tex = new Texture2D(2, 2);
		tex.LoadImage(File.ReadAllBytes(path));
		return tex;
	}

	[Fact]
	public void drawingBoardAndTshirtAreSavedAsPngs()
	{
		GameScene shop = startShop();
		shop.showDrawBoardDialog();
		run(1f);
		DrawBoardDialog board = shop.drawBoardDlg;
		drawAt(board, 1, 1);	// in the indicator's first colour
		board.colorIndicator.setColor(Color.red);
		board.doSelectColor(board.colorIndicator.gameObject);
		drawAt(board, 5, 6);
		// green saved to the panel's third button
		board.doSelectColor(board.getColorButtonByIndex(2));
		board.colorIndicator.setColor(Color.green);
		board.doSaveColor();
		board.doOkay();
		run(1f);
		Texture2D tex = png(GameManager.getStaticDrawingBoardFilePath());
		Assert.Equal(96, tex.width);
		// The indicator's first colour is black.
		Assert.Equal(Color.black, tex.GetPixel(1, 1));
		Assert.Equal(Color.red, tex.GetPixel(5, 6));
		// A pixel never drawn on stays fully transparent.
		Assert.Equal(0f, tex.GetPixel(6, 6).a);
		// The drawing board shows one child after the save.
		Assert.Equal(1, shop.drawingBoard.transform.childCount);

		// the saved colour is restored to the T-shirt's panel and picked from it
		shop.showDrawTshirtDialog();
		run(1f);
		// Button index 2 holds the green saved on the board, so picking it draws green.
		shop.drawTshirtDlg.doSelectColor(shop.drawTshirtDlg.getColorButtonByIndex(2));
		drawAt(shop.drawTshirtDlg, 1, 2);
		shop.drawTshirtDlg.doOkay();
		run(1f);
		Texture2D shirt = png(GameManager.getStaticDrawingTshirtFilePath());
		Assert.Equal(21, shirt.width);
		Assert.Equal(Color.green, shirt.GetPixel(1, 2));

		// cleared and confirmed: no drawing left, the file goes
		shop.showDrawBoardDialog();
		run(1f);
		board.doClear();
		board.doOkay();
		// With nothing drawn, confirming deletes the file instead of saving it.
		Assert.False(File.Exists(GameManager.getStaticDrawingBoardFilePath()));
	}

	[Fact]
	public void monsterDrawingIsAppliedUploadedAndDownloadedByAnother()
	{
		GameScene shop = startShop();
		Monster orc = Monster.getInstance(Monster.Type.Orc, 5);
		GameData.instance.addCustomer(orc);
		// the operating table's list, a monster chosen
		shop.showMonsterListDialog(MonsterListDialog.Function.Drawing);
		run(1f);
		// The block whose data is the orc is picked, as the list's left click would.
		shop.monsterListDlg.didLeftClickMonsterBlock(Object.FindObjectsOfType<MonsterBlock>().First(b => b.dataobj == orc).transform);
		run(1f);
		Assert.True(shop.drawMonsterDlg.isVisible());
		click("faceIndexBtns 2");	// the second face (style)
		shop.drawMonsterDlg.doSelectFaceIndex();
		drawAt(shop.drawMonsterDlg, 10, 20);
		shop.drawMonsterDlg.doOkay();
		run(1f);
		// Face button 2 sets the monster's style to 2.
		Assert.Equal(2, orc.style);
		Assert.True(orc.hasCustImage);
		Assert.NotNull(orc.getCustSprite());

		// upload: refused without an account, done with one
		shop.showDrawMonsterDialog(orc);
		run(1f);
		shop.drawMonsterDlg.doUploadToServer();
		run(1f);
		click("confirmDlg/btnOkay");
		runUntil(() => shop.alertDlg.isVisible(), 5f);
		Assert.Equal("S_ALERT_CANNOT_ACCESS_UID", shop.alertDlg.lblMessage.text);
		shop.alertDlg.hide();
		register("painter1");
		shop.drawMonsterDlg.doUploadToServer();
		run(1f);
		click("confirmDlg/btnOkay");
		// The wait ends only on a message other than the earlier refusal.
		runUntil(() => shop.alertDlg.isVisible() && shop.alertDlg.lblMessage.text != "S_ALERT_CANNOT_ACCESS_UID", 10f);
		Assert.Equal("S_ALERT_UPLOAD_SUCCESSFULLY", shop.alertDlg.lblMessage.text);

		// another player lists the others' works and downloads it; the author learns of the download
		ConnManager conn = Singleton<ConnManager>.Instance;
		JsonData list = null, count = null;
		// The callback's third argument is the JSON list of works; until it arrives, list stays
		// null.
		conn.loadAllCustImageMonsters("buyer1", 0, 0, 0, "", (r, c, d) => list = d);
		runUntil(() => list != null, 10f);
		JsonData work = list[0];
		Assert.Equal("painter1", work["uid"].AsString);
		Assert.Equal(Path.GetFileName(orc.getCustImageFilePath()), work["filename"].AsString);
		register("buyer1");
		bool? downloaded = null;
		// The nullable result tells "no answer yet" (null) apart from a failed download (false).
		conn.downloadCustImageMonster(work["pkey"].AsInt, "buyer1", "painter1", work["filename"].AsString, (r, c, d) => downloaded = r);
		runUntil(() => downloaded != null, 10f);
		Assert.True(downloaded);
		conn.countCustImageMonsterNewDownloads("painter1", (r, c, d) => count = d);
		runUntil(() => count != null, 10f);
		// The author has exactly one new download, from buyer1.
		Assert.Equal(1, count.AsInt);
	}
}
