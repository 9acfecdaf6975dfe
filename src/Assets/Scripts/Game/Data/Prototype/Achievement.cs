// an achievement of three grades: goals to reach and gems rewarded for each grade
public class Achievement {

    public const int GRADE_COUNT = 3;

    public string key;
    public int[] goalArray = new int[GRADE_COUNT];
    public int[] rewardArray = new int[GRADE_COUNT];

    private int condition;  // grades already claimed
    private int value;      // current progress

    public override string ToString() {
        return "[Achievement: " + key + "] condition: " + condition + ", value: " + value;
    }

    public int getCondition() {
        return condition;
    }

    public void setCondition(int val) {
        condition = val;
    }

    public int getValue() {
        return value;
    }

    public void setValue(int val) {
        value = val;
    }

    public int getReward(int grade) {
        return rewardArray[grade];
    }

    // the goal of the next grade is reached
    public bool isReachGoal() {
        int grade = condition < GRADE_COUNT ? condition : GRADE_COUNT - 1;
        return value >= goalArray[grade];
    }

    // every grade has been claimed
    public bool isWon() {
        return condition >= GRADE_COUNT;
    }
}
