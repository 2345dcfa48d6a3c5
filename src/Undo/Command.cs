/*
 * Declares the interface undo entries implement: run the step, and report whether to redo.
 */
namespace MAPJESTER.Undo
{
	interface Command
	{
		void Execute();
		bool AutoRedo();
	}
}
