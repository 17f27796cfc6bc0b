/*
 * A panel that reports KeyMaterial through BtClick and can be restored from KeyMaterial.
 */
using System;

namespace UaidReader.ui.Abstraction
{
	public interface IPasswordPannel
	{
		event EventHandler<UaidReader.Implementation.KeyMaterial> BtClick;
		void Restore(UaidReader.Implementation.KeyMaterial key);
	}
}
