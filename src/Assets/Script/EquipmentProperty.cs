// the working properties of a piece of shop equipment (an item maker's production speed)
public class EquipmentProperty {

    public float productionSpeed = 1f;

    public float getProductionSpeed() {
        return productionSpeed;
    }

    public static implicit operator EquipmentProperty(ItemMaker maker) {
        if (maker == null) {
            return null;
        }
        return new EquipmentProperty { productionSpeed = maker.getProductionSpeed() };
    }
}
