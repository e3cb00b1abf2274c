/*
 * Evaluates call-style expressions such as name(a,b) through handlers registered by lowercased
 * name, with SampleHandler registered by the constructor. The first use of an expression parses it
 * and caches, under its exact text, its argument names, its handler and a context slot that starts
 * at null. Invoke hands the handler those names plus getter and setter closures over that slot, so
 * state can persist between calls of one expression. Named values set through SetParamValue are
 * kept in a separate table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
    public class ExprFactor
    {
        public delegate object IHanlder(Func<object> getContext, Action<object> setContext, params object[] args);

        static object SampleHandler(Func<object> getContext, Action<object> setContext, params object[] args)
        {
            // Needs at least two arguments and ignores the rest.
            // Invoke<string>("SampleHandler(x,y)") receives the strings "x" and "y" and
            // concatenates their string conversions.
            if (args.Length < 2)
                throw new Exception("Not enough parameter!");

            var first = args[0].GetObjTranNull<string>();
            var second = args[1].GetObjTranNull<string>();

            return (first + second).GetObjTranNull<string>();
        }

        private Func<string, string> _keyConverter;

        /// <summary>
        ///  构造ExprFactor的参数
        ///  keyConverter: 对Key(param name)预先进行转换的方法
        ///                方法一般是需要大小写转换的情况。有的情况是大小，
        ///                有的情况下不是大小写
        /// </summary>
        /// <param name="keyConverter"></param>
        public ExprFactor(Func<string, string> keyConverter = null)
        {
            // A null converter becomes the identity. Field initializers run before this body, so
            // _handlerByName already exists for the SetHandler call below.
            keyConverter = keyConverter ?? (key => key);
            this._keyConverter = keyConverter;

            // 注册处理函数
            SetHandler("SampleHandler", SampleHandler);
        }

        // 变量名称对应的值
        private Dictionary<string, object> _paramValByName = new Dictionary<string, object>();

        public void SetHandler(string name, IHanlder handler)
        {
            // Names differing only in case share one entry, and a later registration replaces the
            // earlier one.
            _handlerByName[name.ToLower()] = handler;
        }

        public IHanlder GetHandler(string name)
        {
            // Throws KeyNotFoundException for a name that was never registered.
            return _handlerByName[name.ToLower()];
        }

        // 函数名字称对应的回调方法
        private Dictionary<string, IHanlder> _handlerByName = new Dictionary<string, IHanlder>();

        public void SetParamValue<T>(string name,T value)
        {
            // Stored under the name passed through the key converter, the same key that
            // IsContainsParam and GetParamValue<T> look up.
            _paramValByName[_keyConverter(name)] = value;
        }

        // 清除所有变量值
        public void ClearAllParamValue()
        {
            _paramValByName.Clear();
        }

        // 是否包括名称为 name 的变量
        public bool IsContainsParam(string name)
        {
            return _paramValByName.ContainsKey(_keyConverter(name));
        }

        public T GetParamValue<T>(string name)
        {
            // A missing key and a failed conversion are both rethrown as one exception that names
            // the parameter.
            try
            {
                return _paramValByName[_keyConverter(name)].GetObjTranNull<T>();
            }
            catch (Exception ex)
            {
                throw new Exception("Param value of name " + name + " is not found", ex);
            }
            
        }  

        // 获得变量的值，名称先转换为小写
        private object GetParamValue(string name)
        {
                return _paramValByName[name.ToLower()];    
        }

        // 是否包括变量，名称先转换为小写
        private bool ContainsParam(string name)
        {
            return _paramValByName.ContainsKey(name.ToLower());
        }

        // 表达式对应的参数名、处理函数和上下文，表达式区分大小写
        
        private Dictionary<string, string[]> _paramNamesByExpr = new Dictionary<string, string[]>();
        private Dictionary<string, IHanlder> _handlerByExpr = new Dictionary<string, IHanlder>();
        private Dictionary<string, object> _handlerContextByExpr = new Dictionary<string, object>();

        private void BindExpression(string expression)
        {
            // func(par1,par2,par3....)
            if (_handlerByExpr.ContainsKey(expression))
                return;

            // AR keeps each comma-separated piece exactly as written: "Concat(a, b)" gives FN
            // "Concat" and AR "a" and " b". "f()" has no argument text and doesn't match, so
            // Captures[0] throws.
            var mth = Regex.Match(expression, @"(?<FN>.+)\(([,]?(?<AR>[^,]+))+\)");
            var fnName = mth.Groups["FN"].Captures[0].Value;
            var arNames = mth.Groups["AR"].Captures.Cast<Capture>().Select(capture => capture.Value).ToArray();

            // Names are stored before the handler lookup; if GetHandler throws, _handlerByExpr
            // still lacks the key and the next call parses the expression again.
            _paramNamesByExpr[expression] = arNames;
            _handlerByExpr[expression] = GetHandler(fnName);
            _handlerContextByExpr[expression] = null;
        }

        public IEnumerable<string> GetSeqParamName(string expression)
        {
            BindExpression(expression);

            return _paramNamesByExpr[expression];
        }

        // 调用表达式对应的处理函数，并将结果转换为 T
        public T Invoke<T>(string expression)
        {
            BindExpression(expression);

            // The arguments are the literal names taken from the expression, not values from
            // _paramValByName.
            return _handlerByExpr[expression].Invoke(
                () => { return _handlerContextByExpr[expression]; },
                context => { _handlerContextByExpr[expression] = context; },
                _paramNamesByExpr[expression]).GetObjTranNull<T>();
        }
    }
}
