namespace JalbeNex.Converts
{
    /// <summary>
    /// Same negation as NegConverter, under the name the views also declare.
    /// </summary>
    public class BoolToOppositeConverter : NegConverter
    {
    }
}
