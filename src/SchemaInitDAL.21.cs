using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
	public partial class SchemaInitDAL : BaseDAL
	{

	}
}
