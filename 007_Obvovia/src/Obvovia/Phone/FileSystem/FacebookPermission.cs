namespace Obvovia.Phone.FileSystem{public enum FacebookPermission:int{Public=0,Friends=1,OnlyMe=2,}}
