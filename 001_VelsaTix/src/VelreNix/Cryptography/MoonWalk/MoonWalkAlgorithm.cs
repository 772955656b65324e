/*
 * Generates a JavaScript encoder that has a fresh list of random numbers built into it, and later
 * reverses that encoding on the server using the same list. GetEncryptionAlgorithm stores the list
 * under the caller's key in a static table shared by every instance, so Decrypt only works with
 * the same key and within about one minute. The table is created lazily and accessed under a lock.
 * Each table entry holds an "expiry|list" string. Decrypt splits the encoded text into one token
 * per character, rebuilds a number from each token, and divides it by the key product for that
 * position.
 */
using System;
using System.Text;
using MelveZo;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace VelreNix.Cryptography.MoonWalk
{
    public class MoonWalkAlgorithm
    {
        /// <summary>
        /// Maps the caller key to "expiry|comma-separated numbers", where expiry is an OLE
        /// Automation date.
        /// </summary>
        private static Hashtable _EncryptionKeys;
        private static readonly object _EncryptionKeysLock = new object();

        private static void InitEncryptionKeys()
        {
            if (_EncryptionKeys == null)
                _EncryptionKeys = new Hashtable();
        }

        /// <summary>
        /// Sets the expiry one minute after the current local time; a repeated key replaces both
        /// the timer and the list.
        /// </summary>
        private static void SetEncryptionKey(string Key, string Secret)
        {
            lock (_EncryptionKeysLock)
            {
            InitEncryptionKeys();

            DateTime ExpireDate = DateTime.Now.AddMinutes(1d);

            if (_EncryptionKeys.ContainsKey(Key))
                _EncryptionKeys[Key] = ExpireDate.ToOADate().ToString().Replace(",", ".") + "|" + Secret;
            else
                _EncryptionKeys.Add(Key, ExpireDate.ToOADate() + "|" + Secret);
            }
        }

        /// <summary>
        /// Returns an empty string when the key is unknown, the entry does not split into exactly
        /// two parts, or the expiry has passed. Decrypt treats that empty result as a failure.
        /// </summary>
        private static string GetSecret(string Key)
        {
            string SecretAndTimer;
            lock (_EncryptionKeysLock)
            {
            InitEncryptionKeys();
            if (!_EncryptionKeys.ContainsKey(Key))
                return string.Empty;

            SecretAndTimer = _EncryptionKeys[Key].ToString();
            }
            string[] Datas = SecretAndTimer.Split('|');
            if (Datas.Length != 2)
                return string.Empty;

            double DateInstance = Datas[0].ToDouble();
            if (DateInstance < DateTime.Now.ToOADate())
                return string.Empty;
            return Datas[1];
        }

        /// <summary>
        /// Maps four random bytes into the range [MinValue, MaxValue) using modulo. For example,
        /// (50, 100) yields 50 to 99 and (15, 9000) yields 15 to 8999.
        /// </summary>
        private static int NextRandom(System.Security.Cryptography.RandomNumberGenerator Generator, int MinValue, int MaxValue)
        {
            byte[] Buffer = new byte[4];
            Generator.GetBytes(Buffer);
            uint Value = BitConverter.ToUInt32(Buffer, 0);
            return MinValue + (int)(Value % (uint)(MaxValue - MinValue));
        }

        public string GetEncryptionAlgorithm(string SecretKey)
        {
	        string MoonWalkAlgo = @"window.moonWalk=function(m){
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

        	// Builds between 50 and 99 numbers, each from 15 to 8999, joined by commas.
        	string Randoms = string.Empty;
            using (System.Security.Cryptography.RandomNumberGenerator R = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                int RandomCount=NextRandom(R, 50, 100);
                for (int i = 0; i < RandomCount; i++)
                {
                    if (Randoms != string.Empty)
                        Randoms += ",";
                    Randoms += NextRandom(R, 15, 9000);
                }
            }

            // Fills the "[SECRET]" placeholder, so the script receives the numbers as a JavaScript
            // array literal.
            MoonWalkAlgo = MoonWalkAlgo.Replace("SECRET", Randoms);
            MoonWalkAlgo = MoonWalkAlgo.Replace("\r\n", string.Empty);

            // Stores the same list under SecretKey, so Decrypt can rebuild the per-character
            // multipliers.
            SetEncryptionKey(SecretKey,Randoms);
            return MoonWalkAlgo;
        }

        public string Decrypt(string Data, string SecretKey)
        {
            string Randoms = GetSecret(SecretKey);
            if (Randoms == string.Empty) 
                return string.Empty;

	        string[] sRand = Randoms.Split(',');
	        System.Collections.ArrayList aRand = new System.Collections.ArrayList();

	        foreach(string sR in sRand)
            {
                aRand.Add(sR.ToInt());
            }

	        string m=Data;
	        // The script appends an odd digit after every encoded character, so splitting on odd
	        // digits gives one token per character. Even digits stay inside the tokens.
	        string[] sTokens=m.Split(new char[] {'1', '3', '5', '7', '9' });
	        // The last piece is the "==" trailer, so it is not decoded.
	        int l=sTokens.Length-1;
	        System.Collections.ArrayList aRed=new System.Collections.ArrayList();
            for (int i=0;i<l;i++){
		        // Uses the same multiplier as the script: the i-th number times its mirror from
		        // the end, cycling through the list. This must stay identical to the script's
		        // formula.
		        double drm=(int)aRand[i%aRand.Count]*(int)aRand[aRand.Count-((i%aRand.Count)+1)];
		        double ds=System.Math.Round(drm);
		        aRed.Add(System.Convert.ToInt64(ds));
            }

	        string v="",v3="";
	        for (int i=0;i<l;i++){
		        v=sTokens[i];
		        int n=0;
		        string nm="";
		        while(n<v.Length){
			        char ch=v[n];
			        // An even digit is what the script emits for a two-digit chunk that starts
			        // with '0', so each one stands for a single zero digit.
			        if(MelveZo.MathUsefull.IsNumber(ch.ToString())!=false){
				        nm+="0";
			        }
			        else{
				        int c=System.Convert.ToInt32(v[n]);
				        // Characters 'a' to 'j' and 'k' to 't' each encode one digit. Uppercase
				        // letters encode their own two-digit code. Letters 'u' to 'z' are filler
				        // and are skipped.
				        if(c>=97 && c<107){
					        nm+=(c-97);
				        }else if(c>=107 && c<117){
					        nm+=(c-107);
				        }else if(c>=65 && c<91){
					        nm+=c;
				        }
			        }
			        n++;
		        }
		        // Example: 'A' (65) with multiplier 100 gives 6500. The script emits "A", then an
		        // even digit and "k" for the chunk "00", then an odd separator. That token
		        // rebuilds "6500", and 6500 / 100 = 65, which is 'A'.
		        double d=System.Convert.ToInt64(nm)/(long)aRed[i];
		        int ic=System.Convert.ToInt32(System.Math.Ceiling(d));
		        v3+=System.Convert.ToChar(ic);
	        }
	        return v3;
        }
    }
}
