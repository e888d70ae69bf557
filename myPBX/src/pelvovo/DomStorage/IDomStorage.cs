/*
 * Declares string key-value storage: save, delete and load values by id.
 */
using CefSharp.WinForms;

namespace pelvovo.DomStorage
{
	public interface IDomStorage
	{
		void Save(string id, string value);
		void Delete(string id);
		string Load(string id);
	}
}
