/*
 * Holds one configurable assertion that can be read from JSON and checked against a value by
 * forwarding to an ITestRunner. The assertion has an operator, an expected value, an optional
 * upper bound, a name, a description and a visibility flag. Check picks the runner method from
 * Operand. If that call throws, Check coerces a bool check value to 1 or 0, or a numeric string to
 * an int, and checks again; otherwise it rethrows. TestRunner is not serialized, so it must be
 * assigned before Check is called.
 */
using System;
using Newtonsoft.Json;
namespace JalveLor.TestSuite
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class Assertion : IAssert
        {
            public Assertion() { }
            /// <summary>
            /// Range constructors: Value becomes the lower bound and MaxValue the upper bound, as
            /// passed to AreInRange and AreNotInRange.
            /// </summary>
            public Assertion(int value, int maxValue)
            {
                Value = value;
                MaxValue = maxValue;
            }

            public Assertion(double value, double maxValue)
            {
                Value = value;
                MaxValue = maxValue;
            }

            /// <summary>
            /// Single-value constructors leave MaxValue unset, so they suit the equality and
            /// comparison operators.
            /// </summary>
            public  Assertion(string value)
            {
               Value = value;
            }

            public Assertion(int value)
            {
                Value = value;
            }
            public Assertion(double value)
            {
                Value = value;
            }

            public ITestRunner TestRunner { get; set; }

            [JsonProperty("name")]
            public string Name { get; set ; }

            [JsonProperty("operand")]
            public TestOperator Operand { get; set; }

            [JsonProperty("description")]
            public string Description { get; set ; }

            [JsonProperty("value")]
            public dynamic Value { get; set; }


            [JsonProperty("maxValue")]
            public dynamic MaxValue { get; private set; }

            /// <summary>
            /// Defaults to true when the JSON omits "visible", and is passed through to every
            /// runner call.
            /// </summary>
            [JsonProperty("visible")]
            public bool Visible { get; set ; } = true;


            public void Check( dynamic checkValue)
            {

                try
                {
                    // Equality calls pass Value first, while range and comparison calls pass
                    // checkValue first with Value as the bound; for example, AssertGreaterThan
                    // with Value 10 calls AreGreaterThan(checkValue, 10, ...).
                    switch (Operand)
                    {
                        case TestOperator.AssertEqual:
                            TestRunner.AreEqual(Value, checkValue, Description, Name, Visible);
                            break;
                        case TestOperator.AssertNotEqual:
                            TestRunner.AreNotEqual(Value, checkValue, Description, Name,Visible);
                            break;
                        case TestOperator.AssertInRange:
                            TestRunner.AreInRange(checkValue, Value, MaxValue, Description, Name, Visible);
                            break;
                        case TestOperator.AssertNotInRange:
                            TestRunner.AreNotInRange(checkValue, Value, MaxValue, Description, Name, Visible);
                            break;
                        case TestOperator.AssertGreaterThan:
                            TestRunner.AreGreaterThan(checkValue, Value, Description, Name, Visible);
                            break;
                        case TestOperator.AssertLessThan:
                            TestRunner.AreLessThan(checkValue, Value, Description, Name, Visible);
                            break;
                        default:
                            // An Operand outside the handled cases throws here, and that exception
                            // also goes through the catch below.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception )
                {
                    // If either side is null, no coercion is tried and the original exception is
                    // rethrown.
                    if (Value != null && checkValue != null)
                    {
                        bool isBoolean = checkValue is bool;
                        if (isBoolean)
                        {
                           bool boolCheckValue = (bool)checkValue;
                           // A bool check value turns Value into an int before retrying with 1 or
                           // 0, and that change to Value persists after the call.
                           Value = (int)Value;
                           Check(boolCheckValue ? 1 : 0);
                           return;
                        }

                        // Execution stops after the bool retry, so only other check values reach
                        // the type check below.
                        if (checkValue.GetType() != Value.GetType())
                        {
                            // For example, Value 5 with checkValue "5" parses to 5 and is checked
                            // again as an int, while a string such as "abc" falls through to the
                            // rethrow.
                            if (checkValue is string && Value.GetType() != typeof(string))
                            {
                                if (int.TryParse(checkValue as string, out int  result))
                                {
                                    Check(result);
                                    return;

                                }
                            }
                        }
                    }

                    // A bare throw keeps the original exception's stack trace.
                    throw;
                }
            }
    }
}
