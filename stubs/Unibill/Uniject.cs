// Stand-in for the Uniject interfaces that the billing library hands its platform services through
// (logging, key-value storage, resource loading); the project implements them in Uniject.Impl.
using System.IO;

namespace Uniject
{
    public interface ILogger
    {
        string prefix { get; set; }
        void Log(string message);
        void Log(string message, object[] args);
        void LogWarning(string message, params object[] formatArgs);
        void LogError(string message, params object[] formatArgs);
    }

    public interface IStorage
    {
        int GetInt(string key, int defaultValue);
        void SetInt(string key, int value);
        string GetString(string key, string defaultValue);
        void SetString(string key, string val);
    }

    public interface IResourceLoader
    {
        TextReader openTextFile(string path);
    }
}
