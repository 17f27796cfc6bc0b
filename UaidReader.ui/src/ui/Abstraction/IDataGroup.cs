/*
 * Status values, and the id, name, editable status and description a data group exposes.
 */
namespace UaidReader.ui.Abstraction
{
	public enum DataGroupStatus
	{
		None, Wait, OK, Error
	}

	public interface IDataGroupInfo
	{
		int Id { get; }
		string Name { get; }
		DataGroupStatus Status { get; set; }
		string Description { get; set; }
	}

}
