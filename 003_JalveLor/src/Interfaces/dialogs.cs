/*
 * Console and report contracts. ElementType gives the level of console text, and IConsoleBuffer
 * holds observable buffer elements added as text, elements, JSON objects or protocol logs.
 * IJUnitReportProducer gathers test results for a suite.
 */
using System;
using System.Collections.Generic;
using JalveLor.Bundle;
using JalveLor.Linking;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// Members and order match ProtocolLogType, so casting between the two keeps the level;
    /// Default, for text of no level, comes after them.
    /// </summary>
    public enum ElementType
    {
        Info,
        Warn,
        Error,
        Debug,
        Trace,
        Default
    }

    public interface IConsoleBuffer
    {
        event EventHandler<BufferElement> ElementAdded;
        System.Collections.ObjectModel.ObservableCollection<BufferElement> Buffer { get; }
        int Length { get; }
        List<string> StringBuffer();
        void Clear();
        BufferElement ElementAt(int index);
        /// <summary>
        /// Besides the text, carries the sent and received bytes and the response delay for one
        /// element.
        /// </summary>
        void AddTextWithMore(string text, ElementType elementType, byte[] sentBytes, byte [] receivedBytes, int responseDelay, bool bold);
        void Log(string text);
        void Log(string text, bool bold);
        void LogWarning(string text);
        void LogError(string text);
        void AddText(string text, ElementType elementType);
        void AddText(string text, ElementType elementType, bool bold);
        void AddBoldText(string text, ElementType elementType);
        void AddElement(BufferElement bufferElement, ElementType elementType);
        void AddElement(Newtonsoft.Json.Linq.JObject element, ElementType elementType);
        /// <summary>
        /// Takes a protocol log event together with a parser.
        /// </summary>
        void AddLog(ProtocolLogEventArgs log, RalretraParser.IParser parser);
    }


    /// <summary>
    /// Init takes the suite name, and AddTestResult takes file, case and assert names with a
    /// TestResult and failure text; Save, Active and OutputFolder complete it.
    /// </summary>
    public interface IJUnitReportProducer
    {
        string OutputFolder { get; set; }
        bool Active { get; set; }

        void Init(string testSuiteName);
        void Save();
        void AddTestResult(string fileName, string testCaseName, string assertName, TestResult result, string failDescription);
    }
}
