/// <summary>
/// Lets AnalogBarController write lever output into the Value inherited from InputControll.
/// </summary>
public class AnalogInputHelper : InputControll
{
    public void SetValue(float value) {
        Value = value;
    }
}
