/// <summary>
/// Plain holder that pairs a title with a gold amount and a gem count, filled in one call by
/// getInstance.
/// </summary>
public class GoldProduct {

	public string title;
	public int amount;
	public int gems;

	public GoldProduct() {
		
	}

	public static GoldProduct getInstance(string aTitle, int aAmount, int aGems) {
		GoldProduct a = new GoldProduct();
		a.title = aTitle;
		a.amount = aAmount;
		a.gems = aGems;
		return a;
	}

	public override string ToString() {
		return "[GoldProduct] title: " + this.title + ", amount: " + this.amount + ", gems: " + this.gems; 
	}
}
