/*
 * Declares three chart engines and a stored, shareable, cloneable chart template with a definition
 * string and an engine choice, which can be exported to a stream.
 */
using System;
using System.IO;
using MelveZo;

using VelsaTix.TelneNo;
using EvroZo;
using VelsaTix.MelveZo;
using VelsaTix.LorreLio;

namespace VelsaTix.DranoRo
{
    public enum eChartEngine { DeprecatedNevron, DeprecatedDundas, Javascript }

    public interface IChartTemplate : IDbObjectSharing, IExceptionnable, IMD5, IXMLTransformable, IJSONTransformableVerbosable, ICloneable<IChartTemplate>
	{
		string Definition {get;set;}
		eChartEngine ChartEngine { get;set;}
        void Export(Stream outputStream);
	}
}
