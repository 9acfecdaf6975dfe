using System.Linq;
using UnityEngine;
using Xunit;
public class Job25_DbgTest : GameTest
{
	static string d(GameObject g) => g.transform.GetType().Name + ":" + string.Join(",", g.GetComponents<Component>().Select(c => c.GetType().Name));
	[Fact]
	public void dbg()
	{
		startShop();
		Singleton<GameManager>.Instance.changeScene("MirrorScene", false);
		runUntil(() => MirrorScene.instance != null, 5f);
		var m = MirrorScene.instance;
		System.Console.WriteLine("DBG root " + d(m.gameObject) + " objectLayer " + d(m.getObjectLayer().gameObject));
		GameObject p = Resources.Load("Prefabs/Barrel", typeof(GameObject)) as GameObject;
		System.Console.WriteLine("DBG prefab " + d(p));
		Barrel b = Barrel.getInstance(m);
		System.Console.WriteLine("DBG inst " + d(b.gameObject));
		b.transform.SetParent(m.getObjectLayer());
		System.Console.WriteLine("DBG parented " + d(b.gameObject));
		MyUtils.getActualBoundarySize(b); System.Console.WriteLine("DBG size " + d(b.gameObject));
		b.initSortingOrder(0); System.Console.WriteLine("DBG sort " + d(b.gameObject));
		b.generateGems(1); b.setupContents(); System.Console.WriteLine("DBG gems " + d(b.gameObject));
		MyUtils.setOpacity(b.gameObject, 0.2f); System.Console.WriteLine("DBG opac " + d(b.gameObject));
	}
}
