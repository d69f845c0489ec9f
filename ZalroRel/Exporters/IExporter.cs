/*
 * Contract for exporters, each handed a ParFile through Export.
 */
using ZalroRel.ViewModels;

namespace ZalroRel.Exporters
{
	public interface IExporter
	{
		void Export(ParFile par);
	}
}
