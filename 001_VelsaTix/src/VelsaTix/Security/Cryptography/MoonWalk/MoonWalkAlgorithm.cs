/*
 * Implements a one-minute challenge scheme that hides text typed in a browser.
 * GetEncryptionAlgorithm makes a random list of integers, puts it into a JavaScript function that
 * encodes a string, and stores the list under the caller's key with an expiry one minute ahead.
 * Decrypt takes the encoded string and the same key, fetches the list, rebuilds the per-character
 * multipliers and turns the letter and digit groups back into characters. Both paths share the
 * static key table, which is guarded by one lock. Decrypt returns an empty string if no
 * GetEncryptionAlgorithm call was made for the key, or if its entry has expired.
 */
using System.Collections;
using System.Globalization;
using System.Web;
using VelsaTix.Core;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;

namespace VelsaTix.Security.Cryptography.MoonWalk
{
    /// <summary>
    /// Encapsulates the MoonWalk algorithm.
    /// </summary>
    public class MoonWalkAlgorithm
    {
        /// <summary>
        /// Creates the table lazily; callers already hold _keysLock, so it is created only once.
        /// </summary>
        private static void InitEncryptionKeys()
        {
            if (_encryptionKeys == null)
            {
                _encryptionKeys = new Hashtable();
            }
        }

        private static void SetEncryptionKey(string key, string secret)
        {
            lock (_keysLock)
            {
                InitEncryptionKeys();

                // The entry is stored as an OLE Automation date one minute ahead, then '|', then
                // the secret. Reusing a key replaces its secret and restarts the minute.
                System.DateTime dt = System.DateTime.Now.AddMinutes(1);
                if (_encryptionKeys.ContainsKey(key))
                {
                    _encryptionKeys[key] = dt.ToOADate().ToString(CultureInfo.InvariantCulture) + "|" + secret;
                }
                else
                {
                    _encryptionKeys.Add(key, dt.ToOADate() + "|" + secret);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the key is absent, when the entry does not split into
        /// exactly two parts on '|', or when its expiry has passed.
        /// </summary>
        private static string GetSecret(string key)
        {
            string value;
            lock (_keysLock)
            {
                InitEncryptionKeys();
                if (!_encryptionKeys.ContainsKey(key))
                    return string.Empty;
                value = _encryptionKeys[key].ToString();
            }
            // Only the table read happens inside the lock; the parsing below works on a local
            // copy.
            string[] values = value.Split('|');
            if (values.Length != 2)
                return string.Empty;
            double dt = Converter.ToDouble(values[0]);
            if (dt < System.DateTime.Now.ToOADate())
                return string.Empty;
            return values[1];
        }

        /// <summary>
        /// Turns four random bytes into an unsigned value and takes it modulo the range width, so
        /// the result lies in [minValue, maxValue). For example, 50 and 100 give 50 to 99; maxValue
        /// must be greater than minValue.
        /// </summary>
        private static int NextRandom(System.Security.Cryptography.RandomNumberGenerator rng, int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            uint value = System.BitConverter.ToUInt32(buffer, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// Gets the algorithm function (if executed, it will return the pasword in the unique key)
        /// </summary>
        /// <param name="secretKey">A unique key.</param>
        /// <returns>The algorithm function.</returns>
        public string GetEncryptionAlgorithm(string secretKey)
        {
            // The script multiplies each character code by s[i%n]*s[n-1-i%n] and cuts the
            // product's decimal digits into pairs. As an example, with s=[20,30], 'A' gives
            // 65*600=39000. "39" becomes two noise letters u-z plus 'n','t' (k-t mark digits);
            // "00" becomes an even digit plus 'k'; the lone "0" becomes an even digit. Pairs above
            // 90 become two letters a-j, and pairs 65-90 become one capital letter. An odd digit
            // ends each character, and "==" ends the output.
            string JavascriptFunction = @"window.moonWalk=function(m){
                                    var s=[SECRET], 
                                    p=function(n) {return parseInt(n,10);},
                                    sfc=function(n) {return String.fromCharCode(n);},
                                    rp=function(im) {
                                            var num=Math.round(Math.random()*10);
                                            if((num%2)===0&&im===1){num=num+1;}
                                            if((num%2)!==0&&im!==1){num=num-1;}
                                            if(num>=10){num=(im===1)?9:8;}
                                            return num;
                                    },
                                    nt=function(n) {
                                           var ap,bp, 
                                            v=n+'', 
                                            a=v.substring(0,1), 
                                            b=v.substring(1,2), 
                                            rnd=Math.round(Math.random()*200);
                                           a=(p(a)*rp(1)*rnd)+'';
                                           rnd=Math.round(Math.random()*150);
                                           b=(p(b)*rp(1)*rnd)+'';
                                           ap=122-p(a.substring(0,1));
                                           if(ap<117){ap=((rnd%2)===0)?118:119;}
                                           bp=122-p(b.substring(0,1));
                                           if(bp<117){bp=((rnd%2)===0)?120:117;}
                                           return sfc(ap)+sfc(bp);
                                    },
                                    rt= function(n){
                                            var b=n+'',
                                            t1=p(b.substring(0,1))+97, 
                                            t2=p(b.substring(1,2))+97; 
                                            return sfc(t1)+sfc(t2);
                                    },
                                    tg=function(n) {
                                            var b=n+'', 
                                            r='';
                                            if(b.length===2){r=nt(n);}
                                            r+=sfc(p(b.substring(0,1))+107);
                                            if(b.length===2){r+=sfc(p(b.substring(1,2))+107);}
                                            return r;
                                   },
                                mEnc=[],i,j,r,o,v,f,fn;
                        for(i=0;i<m.length;i++){
                                r=Math.round(s[i%s.length]*s[s.length-((i%s.length)+1)]);
                                mEnc[i]=m.charCodeAt(i)*r;
                            }
                        o='';
                        for(i=0;i<m.length;i++){
                                v=mEnc[i]+'';
                                j=0;
                                while(j<v.length){
                                    f=v.substring(j,j+2);
                                    fn=p(f);
                                    if(f.substring(0,1)==='0'){
                                        o+=rp(0);
                                        if(f==='0'){j=(j+2);continue;}
                                    }
                                    if(fn>90){o+=rt(fn);}
                                    else if(fn<65){o+=tg(fn);}
                                    else{o+=sfc(fn);}
                                    j=(j+2);
                                }
                                o+=rp(1);
                        }
                    return o+'==';
                }";
            // Builds 50 to 99 comma-separated integers, each from 15 to 8999, with no leading
            // comma.
            string secret = string.Empty;
            using (System.Security.Cryptography.RandomNumberGenerator r1 = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                int number = NextRandom(r1, 50, 100);
                for (int i = 0; i < number; i++)
                {
                    if (secret != string.Empty)
                        secret += ",";
                    secret += NextRandom(r1, 15, 9000).ToString();
                }
            }
            // The literal SECRET inside the brackets becomes the list, so the script receives it
            // as a JavaScript array.
            JavascriptFunction = JavascriptFunction.Replace("SECRET", secret);
            JavascriptFunction = JavascriptFunction.Replace("\r\n", string.Empty);
            // Saving the same list under secretKey lets Decrypt rebuild the multipliers; the
            // client must send its result back within a minute.
            SetEncryptionKey(secretKey, secret);
            return JavascriptFunction;
        }

        /// <summary>
        /// Decrypts the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="secretKey">The secret key.</param>
        public string Decrypt(string data, string secretKey)
        {
            // An unknown or expired key gives an empty result without reading data.
            string secret = GetSecret(secretKey);
            if (secret == string.Empty)
                return string.Empty;
            string[] values = secret.Split(',');
            System.Collections.ArrayList realSecret = new ArrayList();
            foreach (string value in values)
            {
                realSecret.Add(Converter.ToInt(value));
            }
            string dataDecoded = data;
            // Odd digits appear only as character separators, so splitting on them gives one part
            // per character plus the trailing "==" part. That is why the count below is Length -
            // 1.
            string[] dataParts = dataDecoded.Split('1', '3', '5', '7', '9');
            int numPas = dataParts.Length - 1;
            ArrayList realSecretCalculation = new ArrayList();
            for (int i = 0; i < numPas; i++)
            {
                // Rebuilds the same pairing the script uses, multiplying the entry i positions
                // from the start by the entry i positions from the end.
                double rt = ((int)realSecret[i % realSecret.Count]) * ((int)realSecret[realSecret.Count - ((i % realSecret.Count) + 1)]);
                double rr = System.Math.Round(rt);
                realSecretCalculation.Add(System.Convert.ToInt64(rr));
            }
            string dataOutput = "";
            for (int i = 0; i < numPas; i++)
            {
                string datPar = dataParts[i];
                int ptr = 0;
                string vi = "";
                // Rebuilds the product's decimal string from one part by reading each symbol in
                // turn.
                while (ptr < datPar.Length)
                {
                    // Inside a part only even digits occur, and each stands for a zero digit of
                    // the product.
                    if (MathUsefull.IsNumber(datPar[ptr].ToString(CultureInfo.InvariantCulture)))
                    {
                        vi = vi + "0";
                    }
                    else
                    {
                        int val = System.Convert.ToInt32(datPar[ptr]);
                        // Letters u-z (the noise from the script) and '=' match none of these
                        // ranges, so they add nothing.
                        if (val >= 97 && val < 107) //Encode a->j
                            vi = vi + (val - 97);
                        else if (val >= 107 && val < 117) //Encode k->t
                            vi = vi + (val - 107);
                        else if (val >= 65 && val < 91) //Encode A->Z
                            vi = vi + val;
                    }
                    ptr++;
                }
                // In the earlier example, "39000" divided by 600 gives 65, which becomes 'A'. Both
                // operands are long, so the division is integral before Ceiling is applied.
                long vr = System.Convert.ToInt64(vi);
                double var = vr / ((long)realSecretCalculation[i]);
                int varInt = System.Convert.ToInt32(System.Math.Ceiling(var));
                dataOutput = dataOutput + System.Convert.ToChar(varInt).ToString(CultureInfo.InvariantCulture);
            }
            return dataOutput;
        }

        /// <summary>
        /// Maps each caller's key to its "expiry|secret" string. It is shared by all instances and
        /// read and written only under _keysLock.
        /// </summary>
        private static Hashtable _encryptionKeys;

        /// <summary>
        /// Serializes creation, writes and reads of _encryptionKeys across threads.
        /// </summary>
        private static readonly object _keysLock = new object();
    }
}
