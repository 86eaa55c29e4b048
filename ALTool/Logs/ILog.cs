/*
 * Contract that records one kind of change made to a session element.
 */
using ALTool.ALService;
namespace ALTool.Logs {
	interface ILog {
		void LogChange(ALTool.ALService.SessionElemData result, SessionChangeTypes change);
	}
}
