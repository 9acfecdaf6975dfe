// Keys of the stock market and strategy texts (looked up through MyUtils.getString, MyScene.alert and speak).
public static class Strings {
	/// <summary>
	/// Each value is the same text as its constant's name, so a key written as a literal matches
	/// it. These are labels of the stock market dialog.
	/// </summary>
	public const string S_STOCK_MARKET_DLG_TITLE = "S_STOCK_MARKET_DLG_TITLE";
	public const string S_STOCK_NAME = "S_STOCK_NAME";
	public const string S_STOCK_PRICE = "S_STOCK_PRICE";
	public const string S_STOCK_CHANGE = "S_STOCK_CHANGE";
	public const string S_STOCK_OWN_NUMBER = "S_STOCK_OWN_NUMBER";
	public const string S_STOCK_AVERAGE_PRICE = "S_STOCK_AVERAGE_PRICE";
	public const string S_AMOUNT = "S_AMOUNT";
	public const string S_TOTAL_MONEY = "S_TOTAL_MONEY";
	/// <summary>
	/// Button labels: sell, buy and close.
	/// </summary>
	public const string S_SELL = "S_SELL";
	public const string S_BUY = "S_BUY";
	public const string S_CLOSE = "S_CLOSE";
	/// <summary>
	/// Confirmation text keys, to be filled with format parameters.
	/// </summary>
	public const string S_THE_STOCK = "S_THE_STOCK";
	public const string S_CONFIRM_BUY_SOMETHING = "S_CONFIRM_BUY_SOMETHING";
	public const string S_CONFIRM_SELL_SOMETHING = "S_CONFIRM_SELL_SOMETHING";
	/// <summary>
	/// Keys named for stock gains and losses.
	/// </summary>
	public const string S_GROWL_STOCK_EARN_MONEY = "S_GROWL_STOCK_EARN_MONEY";
	public const string S_GROWL_STOCK_LOSE_MONEY = "S_GROWL_STOCK_LOSE_MONEY";
	/// <summary>
	/// Alert keys: lost connection, a wrong amount, too little money, and a strategy already
	/// running.
	/// </summary>
	public const string S_ALERT_CONNECTION_LOST = "S_ALERT_CONNECTION_LOST";
	public const string S_ALERT_INPUT_AMOUNT_WRONG = "S_ALERT_INPUT_AMOUNT_WRONG";
	public const string S_ALERT_MONEY_IS_NOT_ENOUGH = "S_ALERT_MONEY_IS_NOT_ENOUGH";
	public const string S_ALERT_THERE_IS_ALREADY_A_STRATEGY = "S_ALERT_THERE_IS_ALREADY_A_STRATEGY";
	/// <summary>
	/// Keys of the strategy dialog and its promotion texts.
	/// </summary>
	public const string S_STRATEGY_DLG_TITLE = "S_STRATEGY_DLG_TITLE";
	public const string S_STRATEGY_PROMOTION = "S_STRATEGY_PROMOTION";
	public const string S_STRATEGY_HIRE_EMPLOYEE = "S_STRATEGY_HIRE_EMPLOYEE";
	public const string S_CONFIRM_PROCESS_PROMOTION = "S_CONFIRM_PROCESS_PROMOTION";
	public const string S_SPEAK_STRATEGY_PROMOTION = "S_SPEAK_STRATEGY_PROMOTION";
}
