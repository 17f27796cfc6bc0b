namespace UaidReader.Abstraction
{
  /// <summary>
  /// A document read from the chip; the models in Model/PersonalData.cs implement it.
  /// </summary>
  public interface IDocument : IPersonalData
  {
  }
}
