/*
 * Holds a fallback model as one JSON string constant, with an empty header, an empty types array
 * and three methods: GetVersionString in family LinkManager, then GetModelVersion and
 * GetCompleteModel in family Ralretra.
 */
namespace JalveLor.Protocols.JsonProtocol
{
    internal static class RalretraJsonProtocolDefaults
    {
        /// <summary>
        /// Each of the three methods takes no in-parameters, returns a single ascii out-parameter
        /// (swVersion, version, model) whose length is the string "0", and has an empty protocol
        /// array. Inside the verbatim @ string each doubled quote stands for one quote in the JSON,
        /// so edits must keep that doubling for the text to stay valid JSON.
        /// </summary>
        public const string DefaultModelJson = @"
        {
        ""header"":{},
        ""types"": [],
        ""methods"":[    
            {
                ""command"": ""GetVersionString"",
                ""family"": ""LinkManager"",
                ""inParams"": [],
                ""outParams"": [
                      {
                        ""name"": ""swVersion"",
                        ""type"": ""ascii"",
                        ""length"":""0""
                      }
                ], 
                ""protocol"": []                
            },
            {
                ""command"": ""GetModelVersion"",
                ""family"": ""Ralretra"",
                ""inParams"": [],
                ""outParams"": [
                      {
                        ""name"": ""version"",
                        ""type"": ""ascii"",
                        ""length"":""0""
                      }
                ], 
                ""protocol"": []                
            },
            {
                ""command"": ""GetCompleteModel"",
                ""family"": ""Ralretra"",
                ""inParams"": [],
                ""outParams"": [
                      {
                        ""name"": ""model"",
                        ""type"": ""ascii"",
                        ""length"":""0""
                      }
                ], 
                ""protocol"": []                
            }
        ]}";
    }
}
