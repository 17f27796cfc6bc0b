/*
 * Declares an asynchronous yes-or-no match of a byte block and its sfi value.
 */
using System;
using System.Threading.Tasks;

namespace UaidReader.ui.Abstraction
{
	public interface IMatchContext
	{
		Task<Boolean> MatchAsync(Int32 sfi, Byte[] data);
	}
}
