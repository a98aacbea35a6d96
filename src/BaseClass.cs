/*
 * Declares an empty internal class.
 */
namespace AutotuningModule
{
	class BaseClass
	{
	}
}
