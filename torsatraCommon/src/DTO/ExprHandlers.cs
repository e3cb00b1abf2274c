/*
 * Registers a fixed set of named expression functions in one ExprFactor and implements them,
 * mostly as string-in, string-out transforms over parameter values held in that factor. Every
 * handler shares the signature (getContext, setContext, args). In most of them args[0] names a
 * parameter that is read through the factor, and the remaining args are literal options, often
 * wrapped in double quotes that get trimmed. ParseDate and ChkIsDate keep a ParseDateContext
 * through getContext/setContext, so the format list is built on the first call and reordered on
 * later calls. DBTryParseDateTime is the shared step that accepts a parsed date only inside a
 * fixed range.
 */
using SOLDERALog;
using torsatra.Common.Util;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// Callers look functions up through Binder, or add more with SetHandler, after the constructor
    /// has registered the built-in set.
    /// </summary>
    public class ExprHandlers
    {
        /// <summary>
        /// Cached parse settings for ParseDate and ChkIsDate. A null CultureInfo makes
        /// DateTime.TryParseExact use the current culture. Formats is tried in order, and the
        /// format that matched last is moved to the front.
        /// </summary>
        public class ParseDateContext
        {
            public System.Globalization.CultureInfo CultureInfo { get; set; }
            public System.Globalization.DateTimeStyles DateTimeStyles { get; set; }
            public string[] Formats { get; set; }
        }
        /// <summary>
        /// Has the same shape as DateTime.TryParse, so DBTryParseDateTime can wrap either an
        /// exact-format parse or the default parse.
        /// </summary>
        public delegate bool RawTryParseDateTime(string readable, out DateTime result);
        /// <summary>
        /// expression所组成的函数
        /// </summary>
        private ExprFactor _exprFactor;

        /// <summary>
        /// The factor receives a function that lowercases a key. Names are registered through it in
        /// the same way that SetHandler registers them later.
        /// </summary>
        public ExprHandlers()
        {
            _exprFactor = new ExprFactor(key => key.ToLower());

            _exprFactor.SetHandler("EmptyHandler", EmptyHandler);
            _exprFactor.SetHandler("AsNumber", AsNumber);
            _exprFactor.SetHandler("FormatDate", FormatDate);
            _exprFactor.SetHandler("ParseDate", ParseDate);
            _exprFactor.SetHandler("CastMoneyToNumber", CastMoneyToNumber);
            _exprFactor.SetHandler("CastMoneyToRoundNumber", CastMoneyToRoundNumber);
            _exprFactor.SetHandler("Md5Handler", Md5Handler);
            // The registered name "Md5Update" differs from the method name Md5UpdateHandler.
            _exprFactor.SetHandler("Md5Update", Md5UpdateHandler);
            _exprFactor.SetHandler("HashCodeHandler", HashCodeHandler);
            _exprFactor.SetHandler("SHA1Handler", SHA1Handler);
            _exprFactor.SetHandler("SubString", SubString);
            _exprFactor.SetHandler("NVLStr", NVLStr);
            _exprFactor.SetHandler("SubUTF8ByteString", SubUTF8ByteString);
            _exprFactor.SetHandler("ChkStrLtLen", ChkStrLtLen);
            _exprFactor.SetHandler("ChkIsNumber", ChkIsNumber);
            _exprFactor.SetHandler("ChkIsInt", ChkIsInt);
            _exprFactor.SetHandler("ChkIsLong", ChkIsLong);
            _exprFactor.SetHandler("ChkGtNumber", ChkGtNumber);
            _exprFactor.SetHandler("ChkLtNumber", ChkLtNumber);
            _exprFactor.SetHandler("ChkBetweenNumber", ChkBetweenNumber);
            _exprFactor.SetHandler("ChkIsDate", ChkIsDate);
        }
        
        /// <summary>
        /// True for any non-empty expression, including whitespace only. The expression is not
        /// parsed here.
        /// </summary>
        public bool GetIsHit(string expression)
        {
            return !string.IsNullOrEmpty(expression);
        }

        /// <summary>
        /// Ignores all arguments and gives null.
        /// </summary>
        private static object EmptyHandler(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            return null;
        }

        /// <summary>
        /// If args[0] names a known parameter, that parameter's value is returned as is and nothing
        /// is hashed. Otherwise the call becomes Md5Handler with args shifted left by one, so
        /// args[1] becomes the separator and args[2..] the parameter names.
        /// </summary>
        private object Md5UpdateHandler(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var appendStr = args[0].ToString();
            if (_exprFactor.IsContainsParam(appendStr))
            {
                return _exprFactor.GetParamValue<string>(appendStr);
            }
            else
            {
                return Md5Handler(getContext, setContext, args.Skip(1).ToArray());
            }
        }

        /// <summary>
        /// Checks that a parameter holds a number and returns the text with the commas removed,
        /// never a decimal. For example, "1,234.50" gives "1234.50" and "12a" gives "". A missing
        /// or empty parameter also gives "".
        /// </summary>
        public object AsNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            var parameter1Value = "";
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }

            if (string.IsNullOrEmpty(parameter1Value))
            {
                return "";
            }
            // 去掉金额内的千位逗号
            parameter1Value = parameter1Value.Replace(",", "");
            decimal transInt;
            var isValidAmount = decimal.TryParse(parameter1Value, out transInt);
            if (isValidAmount)
            {
                // The cleaned string is returned, not transInt, so its digits and scale come
                // through unchanged.
                return parameter1Value;
            }
            else
            {
                return "";
            }
            
        }

        /// <summary>
        /// Parses a parameter's value with DateTime.TryParse in the current culture and writes it
        /// in the format given in args[1]. For example, "2020-03-05" with "\"yyyyMMdd\"" gives
        /// "20200305". Unparsable text gives "".
        /// </summary>
        public object FormatDate(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            //拿到这段表达式值，需要解析的文字
            var parameter2 = args[1].ToString();
            //文本格式化格式，类似yyyyMMdd这种文本
            //经常传递为'yyyyMMdd'，此条记录外层为单引号不能为‘字符，需去掉
            parameter2 = parameter2.GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }

            if (string.IsNullOrEmpty(parameter1Value))
            {
                // A missing parameter leaves parameter1Value as "", so it comes out here as "".
                return parameter1Value; //空的，没有值了
            }

            DateTime result = DateTime.MinValue;
            if (DateTime.TryParse(parameter1Value, out result))
            {
                return result.ToString(parameter2);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Runs rawParse, then accepts the result only if it lies strictly between the two bounds
        /// below. Because both bounds are exclusive, 1753-01-02 00:00 itself is rejected and
        /// 1753-01-02 00:00:01 is accepted. At the top end, only times before 9999-12-31 00:00
        /// pass. A date that parses but falls out of range is reset to default(DateTime), and a
        /// debug line is logged when overflowMsg is not empty.
        /// </summary>
        public static bool DBTryParseDateTime(RawTryParseDateTime rawParse, string readable, out DateTime result, string overflowMsg)
        {
            if (rawParse(readable, out result))
            {
                if (_DBMinDateTimeValue < result && result < _DBMaxDateTimeValue)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(overflowMsg))
                {
                    SOLDERALogger.DEFAULT.Debug($"Expression ParseDate failed of range overflow: {overflowMsg}");
                }
                result = default(DateTime);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Both bounds are parsed with en-US month/day order, so "1/2/1753" is January 2 and not
        /// February 1.
        /// </summary>
        private static readonly DateTime _DBMinDateTimeValue = DateTime.Parse("1/2/1753", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
        private static readonly DateTime _DBMaxDateTimeValue = DateTime.Parse("12/31/9999", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));

        /// <summary>
        /// Reads the parameter named args[0] plus "_ORI", not args[0] itself, and returns a
        /// DateTime or null. The context's formats are tried first with TryParseExact, then the
        /// current-culture DateTime.TryParse is tried. An out-of-range date counts as a failure at
        /// each step.
        /// </summary>
        public object ParseDate(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            // This lookup has no IsContainsParam check, unlike most handlers here.
            var parameter1Value = _exprFactor.GetParamValue<string>(parameter1 + "_ORI");

            if (string.IsNullOrEmpty(parameter1Value))
            {
                return null; //空的，没有值了
            }

            // After a context has been stored, args beyond the first are not read again. Its saved
            // format list, in its current order, is used for every later call that gets the same
            // context.
            var context = (ParseDateContext)getContext();
            if (context == null)
            {
                // Caller formats come first, then the built-in ones. With args ("D",
                // "\"dd.MM.yyyy\"") the list is dd.MM.yyyy followed by yyyyMMdd,
                // yyyy-MM-dd and yyyy/M/d. Quotes are trimmed here, as in ChkIsDate.
                context = new ParseDateContext
                {
                    CultureInfo = null,
                    DateTimeStyles = System.Globalization.DateTimeStyles.None,
                    Formats = (args.Length < 2 ? new string[] { } : args.Skip(1).Cast<string>()).Select(format => format.Trim('\"')).Concat(new string[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy/M/d" }).ToArray(),
                };
                // The context is stored before any parsing, so the format list is kept even when
                // this call fails.
                setContext(context);
            }
            
            var formats = context.Formats;
            {
                for (int i = 0; i < formats.Length; i++)
                {
                    // The lambda captures i, but DBTryParseDateTime calls it before the loop moves
                    // on, so each call sees the current format.
                    if (DBTryParseDateTime((string readable, out DateTime parsed) => DateTime.TryParseExact(readable, formats[i], context.CultureInfo, context.DateTimeStyles, out parsed),
                        parameter1Value, out DateTime result, $"input:[{parameter1Value}] formate:[{formats[i]}]"))
                    {
                        if (i != 0)
                        {
                            string hit = formats[i];
                            // Moves the matching format to the front and keeps the others in
                            // order. For example, [a, b, c] with a hit on c becomes [c, a, b].
                            // context.Formats is replaced with a new array while the loop still
                            // holds the old one, and the method returns at once.
                            context.Formats = new string[] { hit }.Concat(formats.Where(item => item != hit)).ToArray();//下次使用这一格式优先
                        }
                        return result;
                    }
                };
                if (DBTryParseDateTime(
                        (string readable, out DateTime parsed) => DateTime.TryParse(readable, out parsed), parameter1Value,
                        out DateTime defaultResult, $"input:[{parameter1Value}] formate:[{"default"}]"))
                {
                    return defaultResult;
                }

                // Aggregate puts each next item in front of the accumulated text, so the formats
                // are listed in reverse. For example, [a, b, c] is logged as "c,b,a".
                SOLDERALogger.DEFAULT.Debug("Expression ParseDate failed on [" + parameter1Value + "] with this formates: [" + formats.Aggregate((sentence, next) => { return next + "," + sentence; }) + "]");
                return null;
            }

        }

        /// <summary>
        /// Keeps only digits, '.' and '-' from a parameter's value. If args[1] gives a precision
        /// above zero, the decimals are cut to that many digits without rounding.
        /// </summary>
        public object CastMoneyToNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            int precision = -1;
            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }

            if (string.IsNullOrEmpty(parameter1Value))
            {
                return parameter1Value; //空的，没有值了
            }

            if (args.Length > 1)
            {
                // The precision stays -1 when there is no args[1]. Any value that is not above
                // zero means no cut.
                precision = args[1].ToString().Trim('\"').GetObjTranNull<int>();
            }

            // Every other character is dropped, so "$-1,234.5678" becomes "-1234.5678". The result
            // is not checked to be a valid number.
            parameter1Value = Regex.Replace(parameter1Value, "[^0-9\\.-]", "");

            if (precision > 0 && parameter1Value.IndexOf(".") != -1)
            {
                int position = parameter1Value.IndexOf(".");
                // Keeps the dot plus at most precision digits. For "-1234.5678" with precision 2,
                // position is 5 and 5 > 2, so ".56" is taken and gives "-1234.56". For "1.5", only
                // 2 characters remain, so ".5" is kept in full.
                parameter1Value = parameter1Value.Substring(0, position) + parameter1Value.Substring(position, parameter1Value.Length - position > precision ? precision + 1: parameter1Value.Length - position);
            }

            //将数值，金额当做Number，过滤，.及正负号以外的
            //非法字符过来
            return parameter1Value;
        }
        /// <summary>
        /// Strips a parameter's value to digits, '.' and '-'. If args[1] holds a composite format,
        /// the value is formatted as a decimal; otherwise the stripped string is returned.
        /// </summary>
        public object CastMoneyToRoundNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            string financialFormat = "";
            if (args.Length > 1)
            {
                // financialFormat is used as the whole string.Format pattern, so it needs a
                // placeholder. For example, "{0:F2}" turns "1,234.567" into "1234.57".
                financialFormat = args[1].ToString().Trim('\"');
            }

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }

            if (string.IsNullOrEmpty(parameter1Value))
            {
                return parameter1Value; //空的，没有值了
            }

            //将数值，金额当做Number，过滤，.及正负号以外的
            //非法字符过来
            parameter1Value = Regex.Replace(parameter1Value, "[^0-9\\.-]", "");
            
            if (string.IsNullOrEmpty(financialFormat))
            {
                return parameter1Value;
            }
            var result = string.Format(financialFormat, parameter1Value.GetObjTranNull<decimal>());
            return result;
        }

        /// <summary>
        /// 对Task中HashCodeParamNames所有属性进行SHA1生成
        /// </summary>
        /// <param name="getContext"></param>
        /// <param name="setContext"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private object SHA1Handler(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            // args[0] is the separator and each later arg names a parameter. Every value is
            // trimmed, an empty value becomes "NULL", and any other value is uppercased with the
            // invariant culture. For example, with "|" and values " ab " and "", the hashed text
            // is "AB|NULL".
            var separatorStr = args[0].GetObjTranNull<string>().Trim('\"');
            var sb = "";
            for (int i = 1; i < args.Length; i++)
            {
                var value = _exprFactor.GetParamValue<string>(args[i].ToString()).Trim();
                value = (string.IsNullOrEmpty(value) ? "NULL" : value.Trim().ToUpperInvariant());
                // Each value is at least "NULL" and so never empty. As a result, the separator
                // goes between every pair of values and never in front of the first.
                if (!string.IsNullOrEmpty(sb))
                {
                    sb += separatorStr;
                }
                sb += value;
            }

            return sb.CalculateSHA1Hash(UTF8Encoding.UTF8);
        }
        /// <summary>
        /// 对Task中HashCodeParamNames所有属性进行MD5生成
        /// </summary>
        private object Md5Handler(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            // Same separator and value rules as SHA1Handler, hashed with MD5. A single second
            // argument "_SRC.*" (any case) switches from named parameters to all qualifying
            // fields.
            var separatorStr = args[0].GetObjTranNull<string>().Trim('\"');
            var sb = "";

            // The wildcard applies only when it is the sole name. With more names, "_SRC.*" is
            // looked up like any other parameter name.
            if (args.Length == 2 && string.Equals(args[1].GetObjTranNull<string>(), "_SRC.*", StringComparison.OrdinalIgnoreCase))
            {
                // The "_ALL_FIELDS" parameter must hold the field list, and fields are hashed in
                // that list's order.
                var allFields = _exprFactor.GetParamValue<BindingList<TaskLoaderConfigTableField>>("_ALL_FIELDS");
                foreach (var field in allFields)
                {
                    // A field counts only if it is a present parameter, has a FileColumnName, and
                    // is neither an ID nor a task-ID column.
                    if (_exprFactor.IsContainsParam(field.Name) && !String.IsNullOrEmpty(field.FileColumnName) && !field.IsIDColumn && !field.IsTaskIDColumn)
                    {
                        var value = _exprFactor.GetParamValue<string>(field.Name).Trim();
                        value = (string.IsNullOrEmpty(value) ? "NULL" : value.Trim().ToUpperInvariant());
                        if (!string.IsNullOrEmpty(sb))
                        {
                            sb += separatorStr;
                        }
                        sb += value;
                    }
                }
            }
            else
            {
                for (int i = 1; i < args.Length; i++)
                {
                    var value = _exprFactor.GetParamValue<string>(args[i].ToString()).Trim();
                    value = (string.IsNullOrEmpty(value) ? "NULL" : value.Trim().ToUpperInvariant());
                    if (!string.IsNullOrEmpty(sb))
                    {
                        sb += separatorStr;
                    }
                    sb += value;
                }
            }

            return sb.CalculateMD5Hash(UTF8Encoding.UTF8);
        }

        /// <summary>
        /// The same field selection, normalization and joining as Md5Handler, but the joined text
        /// goes to CalculateHashCode.
        /// </summary>
        private object HashCodeHandler(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var separatorStr = args[0].GetObjTranNull<string>().Trim('\"');
            var sb = "";

            if (args.Length == 2 && string.Equals(args[1].GetObjTranNull<string>(), "_SRC.*", StringComparison.OrdinalIgnoreCase))
            {
                var allFields = _exprFactor.GetParamValue<BindingList<TaskLoaderConfigTableField>>("_ALL_FIELDS");
                foreach (var field in allFields)
                {
                    if (_exprFactor.IsContainsParam(field.Name) && !String.IsNullOrEmpty(field.FileColumnName) && !field.IsIDColumn && !field.IsTaskIDColumn)
                    {
                        var value = _exprFactor.GetParamValue<string>(field.Name).Trim();
                        value = (string.IsNullOrEmpty(value) ? "NULL" : value.Trim().ToUpperInvariant());
                        if (!string.IsNullOrEmpty(sb))
                        {
                            sb += separatorStr;
                        }
                        sb += value;
                    }
                }
            }
            else
            {
                for (int i = 1; i < args.Length; i++)
                {
                    var value = _exprFactor.GetParamValue<string>(args[i].ToString()).Trim();
                    value = (string.IsNullOrEmpty(value) ? "NULL" : value.Trim().ToUpperInvariant());
                    if (!string.IsNullOrEmpty(sb))
                    {
                        sb += separatorStr;
                    }
                    sb += value;
                }
            }

            return sb.CalculateHashCode(UTF8Encoding.UTF8);
        }

        /// <summary>
        /// Expects six arguments: parameter name, allow-null flag, raise flag, log flag, maximum
        /// length and a message with {0} for the value. Text longer than the maximum is reported
        /// and then cut. For example, length 3 turns "abcdef" into "abc", after a throw, a warning,
        /// or nothing.
        /// </summary>
        public object ChkStrLtLen(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var isLog = args[3].GetObjTranNull<string>();
            var length = args[4].GetObjTranNull<int>();
            var message = args[5].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                // The flags count only when they equal "true", ignoring case. With allow-null set,
                // "" and "NULL" (any case) are returned untouched.
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            // A missing parameter leaves "", which is never longer than a non-negative limit and
            // so comes back as "".
            if (parameter1Value.Length > length)
            {
                var fmtMessage = string.Format(message, parameter1Value);
                // A throw takes priority. The log flag is checked only when the raise flag is not
                // "true", and the value is cut only when nothing was thrown.
                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                else if (string.Equals(isLog, "true", StringComparison.OrdinalIgnoreCase))
                {
                    SOLDERALogger.DEFAULT.Warn(fmtMessage);
                }

                parameter1Value = parameter1Value.Substring(0, length);
            }

            return parameter1Value;
        }

        /// <summary>
        /// Expects a parameter name, allow-null flag, raise flag and a message with {0}. A value
        /// that is not a decimal causes a throw, or else a warning followed by null. A valid value
        /// is returned as the original string.
        /// </summary>
        public object ChkIsNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var message = args[3].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            decimal result;
            // A missing parameter reaches this point as "", which fails to parse and is reported
            // like bad text.
            if (!decimal.TryParse(parameter1Value, out result))
            {
                var fmtMessage = string.Format(message, parameter1Value);
                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                // Unlike ChkStrLtLen, there is no separate log flag: a failure that does not throw
                // is always logged as a warning.
                SOLDERALogger.DEFAULT.Warn(fmtMessage);

                return null;
            }
            return parameter1Value;
        }

        /// <summary>
        /// Same arguments and flow as ChkIsNumber, but the test is int.TryParse. For example,
        /// "3000000000" and "1.5" both fail.
        /// </summary>
        public object ChkIsInt(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var message = args[3].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            int result;
            if (!int.TryParse(parameter1Value, out result))
            {
                var fmtMessage = string.Format(message, parameter1Value);

                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                SOLDERALogger.DEFAULT.Warn(fmtMessage);

                return null;
            }
            return parameter1Value;
        }

        /// <summary>
        /// Same arguments and flow as ChkIsNumber, but the test is long.TryParse, which accepts
        /// "3000000000" and rejects "1.5".
        /// </summary>
        public object ChkIsLong(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var message = args[3].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            long result;
            if (!long.TryParse(parameter1Value, out result))
            {
                var fmtMessage = string.Format(message, parameter1Value);
                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                SOLDERALogger.DEFAULT.Warn(fmtMessage);

                return null;
            }
            return parameter1Value;
        }

        /// <summary>
        /// Expects a parameter name, allow-null flag, raise flag, equals-allowed flag, bound and a
        /// message with {0} for the value and {1} for the bound. For example, with bound 10, "10.5"
        /// passes, "10" passes only when equals is allowed, and "abc" fails.
        /// </summary>
        public object ChkGtNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var equalsAllow = args[3].GetObjTranNull<string>();
            var checkNumber = args[4].GetObjTranNull<decimal>();
            var message = args[5].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            bool pass = false;
            decimal result;
            if (!decimal.TryParse(parameter1Value, out result))
            {
                pass = false;
            }
            else
            {
                if (string.Equals(equalsAllow, "true", StringComparison.OrdinalIgnoreCase))
                {
                    pass = result == checkNumber ? true : false;
                }
                // pass holds only the equality result here, so a value passes if it is equal (when
                // allowed) or strictly greater.
                pass = pass || result > checkNumber;
            }

            if (!pass)
            {
                // On failure the message receives the raw text, which can be "" when the parameter
                // is missing.
                var fmtMessage = string.Format(message, parameter1Value, checkNumber);
                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                SOLDERALogger.DEFAULT.Warn(fmtMessage);

                return null;
            }
            return parameter1Value;
        }

        /// <summary>
        /// The mirror of ChkGtNumber. A value passes if it is strictly less than the bound, or
        /// equal to it when args[3] is "true".
        /// </summary>
        public object ChkLtNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var equalsAllow = args[3].GetObjTranNull<string>();
            var checkNumber = args[4].GetObjTranNull<decimal>();
            var message = args[5].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            bool pass = false;
            decimal result;
            if (!decimal.TryParse(parameter1Value, out result))
            {
                pass = false;
            }
            else
            {
                if (string.Equals(equalsAllow, "true", StringComparison.OrdinalIgnoreCase))
                {
                    pass = result == checkNumber ? true : false;
                }
                pass = pass || result < checkNumber;
            }
            if (!pass)
            {
                var fmtMessage = string.Format(message, parameter1Value, checkNumber);
                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                SOLDERALogger.DEFAULT.Warn(fmtMessage);

                return null;
            }
            return parameter1Value;
        }

        /// <summary>
        /// Expects a parameter name, allow-null flag, raise flag, equals-allowed flag, lower bound,
        /// upper bound and a message with {0} to {2}. A value passes when it lies strictly between
        /// the bounds, or equals either bound when allowed. For example, with 1 and 5, "5" passes
        /// only with equals allowed.
        /// </summary>
        public object ChkBetweenNumber(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var equalsAllow = args[3].GetObjTranNull<string>();
            var checkNumberFrom = args[4].GetObjTranNull<decimal>();
            var checkNumberTo = args[5].GetObjTranNull<decimal>();
            var message = args[6].GetObjTranNull<string>().Trim('\"');

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(param))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(param);
                if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        return parameter1Value;
                    }
                }
            }
            bool pass = false;
            decimal result;
            if (!decimal.TryParse(parameter1Value, out result))
            {
                pass = false;
            }
            else
            {
                if (string.Equals(equalsAllow, "true", StringComparison.OrdinalIgnoreCase))
                {
                    pass = result == checkNumberFrom || result == checkNumberTo ? true : false;
                }
                // If the lower bound is above the upper one, the strict test can never hold, and
                // only the allowed endpoints can pass.
                pass = pass || (result > checkNumberFrom && result < checkNumberTo);
            }

            if (!pass)
            {
                var fmtMessage = string.Format(message, parameter1Value, checkNumberFrom, checkNumberTo);
                if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(fmtMessage);
                }
                SOLDERALogger.DEFAULT.Warn(fmtMessage);

                return null;
            }
            return parameter1Value;
        }

        /// <summary>
        /// Checks that a parameter holds a date, using the same cached, self-reordering format list
        /// as ParseDate. It returns the original text, not a DateTime. On failure it throws or
        /// logs, then returns null. The message gets {0} for the value and {1} for the formats in
        /// reverse order.
        /// </summary>
        public object ChkIsDate(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var param = args[0].GetObjTranNull<string>();
            var paramAllowNull = args[1].GetObjTranNull<string>();
            var isRaise = args[2].GetObjTranNull<string>();
            var message = args[3].GetObjTranNull<string>().Trim('\"');

            // The parameter is read without an IsContainsParam check, unlike the other checks.
            var parameter1Value = _exprFactor.GetParamValue<string>(param);
            if (string.Equals(paramAllowNull, "true", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(parameter1Value) || string.Equals(parameter1Value, "NULL", StringComparison.OrdinalIgnoreCase))
                {
                    return parameter1Value;
                }
            }

            // As in ParseDate, the first call fixes the format list for every later call that gets
            // the same context.
            var context = (ParseDateContext)getContext();
            if (context == null)
            {
                // Caller formats start at args[4], after the message. With fewer than five args,
                // Skip(4) yields nothing and only the four built-in formats are used.
                context = new ParseDateContext
                {
                    CultureInfo = null,
                    DateTimeStyles = System.Globalization.DateTimeStyles.None,
                    Formats = (args.Length < 2 ? new string[] { } : args.Skip(4).Cast<string>()).Select(format => format.Trim('\"')).Concat(new string[] { "yyyy-MM-dd hh:MM:ss", "yyyy-MM-dd", "yyyyMMdd", "yyyy/M/d" }).ToArray(),
                };
                setContext(context);
            }

            var formats = context.Formats;
            {
                for (int i = 0; i < formats.Length; i++)
                {
                    // An empty overflowMsg means an out-of-range date fails here without the debug
                    // line that ParseDate writes.
                    if (DBTryParseDateTime((string readable, out DateTime parsed) => DateTime.TryParseExact(readable, formats[i], context.CultureInfo, context.DateTimeStyles, out parsed),
                       parameter1Value, out DateTime result, ""))
                    {
                        if (i != 0)
                        {
                            string hit = formats[i];
                            // Puts the matching format first, as in ParseDate, so a column that
                            // keeps the same layout matches on the first try in later calls.
                            context.Formats = new string[] { hit }.Concat(formats.Where(item => item != hit)).ToArray();//下次使用这一格式优先
                        }
                        return parameter1Value;
                    }
                };
                // The fallback parse uses the current culture, and its date is also held to the
                // range in DBTryParseDateTime.
                if (DBTryParseDateTime(
                        (string readable, out DateTime parsed) => DateTime.TryParse(readable, out parsed), parameter1Value,
                        out DateTime defaultResult, ""))
                {
                    return parameter1Value;
                }

                {
                    var fmtMessage = string.Format(message, parameter1Value, formats.Aggregate((sentence, next) => { return next + "," + sentence; }));
                    if (string.Equals(isRaise, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception(fmtMessage);
                    }
                    SOLDERALogger.DEFAULT.Warn(fmtMessage);

                    return null;
                }
            }
        }

        /// <summary>
        /// Cuts length characters from start; a shorter text gives what it holds from start, so
        /// "abcdef" and "abcd" with 1, 3 give "bcd", "ab" gives "b".
        /// </summary>
        public object SubString(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }

            // null or "" comes back unchanged, and a missing parameter gives "".
            if (string.IsNullOrEmpty(parameter1Value))
            {
                return parameter1Value;
            }
            // start and length count UTF-16 characters, not bytes; SubUTF8ByteString is the
            // byte-based version.
            int start = args[1].GetObjTranNull<int>(), length = args[2].GetObjTranNull<int>();
            // When the text is exactly start + length long, the else branch runs, and
            // Substring(start) there gives the same characters.
            if (parameter1Value.Length > start + length)
            {
                parameter1Value = parameter1Value.Substring(start, length);
            }
            else
            {
                parameter1Value = parameter1Value.Length > start ? parameter1Value.Substring(start) : "";
            }

            return parameter1Value;
        }

        /// <summary>
        /// Returns the parameter's value, or args[1] if the value is missing or empty. args[1] is
        /// returned exactly as given, and no quotes are trimmed from it.
        /// </summary>
        public object NVLStr(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            var defaultStr = args[1].ToString();

            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }

            if (!string.IsNullOrEmpty(parameter1Value))
            {
                return parameter1Value;
            }

            return defaultStr;
        }

        /// <summary>
        /// Cuts length bytes from byte offset start of the UTF-8 form, then drops characters until
        /// the re-encoded text fits in length bytes. If the whole value is not longer than start +
        /// length bytes, it is returned unchanged and start is not applied.
        /// </summary>
        public object SubUTF8ByteString(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            var parameter1 = args[0].ToString();
            var parameter1Value = "";
            //取出变量的值
            if (_exprFactor.IsContainsParam(parameter1))
            {
                parameter1Value = _exprFactor.GetParamValue<string>(parameter1);
            }
            if (string.IsNullOrEmpty(parameter1Value))
            {
                return parameter1Value;
            }
            int start = args[1].GetObjTranNull<int>(), length = args[2].GetObjTranNull<int>();
            // Passing false means no byte-order mark, so the byte offsets start at the first
            // character.
            Encoding encode = new UTF8Encoding(false);
            if (encode.GetBytes(parameter1Value).Length > start + length)
            {
                byte[] subByte = new byte[length];
                Array.Copy(encode.GetBytes(parameter1Value), start, subByte, 0, subByte.Length);
                // A multi-byte character cut at either edge decodes as U+FFFD, which takes 3
                // bytes. For example, "中文abc" with start 0 and length 4 decodes as "中" plus U+FFFD
                // (6 bytes), which is trimmed back to "中".
                parameter1Value = SubstringWithinUtf8Limit(encode.GetString(subByte), subByte.Length);
            }
            return parameter1Value;
        }

        /// <summary>
        /// Adds up the UTF-8 size of each character in order and cuts just before the character
        /// that would pass byteLimit. For example, "aé中" with limit 3 counts 1, 3, 6 and gives
        /// "aé".
        /// </summary>
        public string SubstringWithinUtf8Limit(string text, int byteLimit)
        {
            int ret = 0;
            char[] tempChat = new char[1];
            for (int j = 0; j < text.Length; j++)
            {
                tempChat[0] = text[j];
                // Each char is counted alone, so each half of a surrogate pair is measured
                // separately and not as one four-byte sequence.
                ret += System.Text.Encoding.UTF8.GetByteCount(tempChat);
                if (ret > byteLimit)
                {
                    return text.Substring(0, j);
                }
            }
            return text;
        }

        /// <summary>
        /// Registers a handler in the same factor as the built-in functions, under a name passed
        /// through the same key function.
        /// </summary>
        public void SetHandler(string name, ExprFactor.IHanlder handler)
        {
            _exprFactor.SetHandler(name, handler);
        }

        /// <summary>
        /// Gives out the live factor, so parameter values set through it are the ones the handlers
        /// read.
        /// </summary>
        public ExprFactor Binder
        {
            get
            {
                return _exprFactor;
            }
        }
    }
}
